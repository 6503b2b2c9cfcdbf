/// <summary>
/// Holds achievement identifiers as compile-time string constants, so code can refer to each
/// achievement by a named field rather than a literal.
/// </summary>
public static class GPGSIds {
	public const string achievement_achievement_5 = "YOUR_ACHIEVEMENT_5_ID";
	public const string achievement_achievement_1 = "YOUR_ACHIEVEMENT_1_ID";
	public const string achievement_achievement_2 = "YOUR_ACHIEVEMENT_2_ID";
	public const string achievement_achievement_3 = "YOUR_ACHIEVEMENT_3_ID";
	public const string achievement_achievement_4 = "YOUR_ACHIEVEMENT_4_ID";
}
