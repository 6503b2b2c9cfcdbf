/// <summary>
/// Serializable mission-completion result holding mission and total scores, currency and status.
/// </summary>
[System.Serializable]
public class CompleteMissionDTO {

	public long scoreMission;
	public long scoreTotal;
	public long zcashMission;
	public long zcashTotal;
	public string status;

    public CompleteMissionDTO()
    {
    }
}
