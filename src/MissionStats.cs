/// <summary>
/// The counts of one mission and the score they give.
/// </summary>
public class MissionStats {

    /// <summary>
    /// The constructor leaves these four weights at 0, so the caller must set them before calling
    /// ToString; any weight left unset adds nothing to the score.
    /// </summary>
    public int MissionBonus;
    public int ItemFactor;
    public int ObjectiveFactor;
    public int KillFactor;

    private float walkDistance;
    private int itemsPicked;
    private int shots;
    private int zombiesKilled;
    private int objectives;
    private bool isMapMode;

    public MissionStats(float walkDistance, int itemsPicked, int shots, int zombiesKilled, int objectives, bool isMapMode) {
        this.walkDistance = walkDistance;
        this.itemsPicked = itemsPicked;
        this.shots = shots;
        this.zombiesKilled = zombiesKilled;
        this.objectives = objectives;
        this.isMapMode = isMapMode;
    }

    /// <summary>
    /// The walked distance is listed only in map mode.
    /// </summary>
    public override string ToString() {
        // The int cast drops the fraction, so 12.9 m shows as 12 m.
        string walked = isMapMode ? "Walked: " + (int)walkDistance + " m\n" : string.Empty;
        // Shots and distance are listed but not scored; for example, bonus 100, 3 items at 10, 2
        // objectives at 50 and 4 kills at 5 give 100+30+100+20 = 250.
        int score = MissionBonus + itemsPicked * ItemFactor + objectives * ObjectiveFactor + zombiesKilled * KillFactor;
        return walked + "Items picked: " + itemsPicked + "\nObjectives: " + objectives + "\nZombies killed: " + zombiesKilled
            + "\nShots fired: " + shots + "\nScore: " + score;
    }
}
