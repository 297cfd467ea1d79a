/// <summary>
/// Named numbers for bubble types, one score type and one player boost.
/// </summary>
public static class GameConstants
{
	public enum BubbleTypes
	{
		KrabbyPatty = 0,
		MultiplierX2 = 1,
		MultiplierX4 = 2,
		MultiplierX6 = 3,
		MagnetPower = 4,
		CharacterA = 7
	}

	public enum ScoreTypes
	{
		ReachedBonus = 2
	}

	public enum Playerboosts
	{
		HighVolumeBubbles = 2
	}
}
