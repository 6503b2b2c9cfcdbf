/*
 * Serializable mission objective with its action items and a completion flag. TimeOutSeconds
 * defaults to 600, which is ten minutes.
 */
using System;

[Serializable]
public class ObjectiveDTO {
    public string Name;
    public string Description;

    public string Type = string.Empty;
    public int TimeOutSeconds = 600;
    public ActionItemDTO[] ActionItems;

    public string ItemsOnMap;

	public bool Completed;

	public ObjectiveDTO() {
    }

    public ObjectiveDTO(string name) {
        this.Name = name;
    }
}
