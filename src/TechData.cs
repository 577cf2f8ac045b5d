/// <summary>
/// Tech identifiers from the older tech tree, used as indices into GameSpace.techAvailable.
/// </summary>
public static class TechData {
	public static class ID {
		public const int BenignEmergentMedium3 = (int)TechType.BENIGN_EMERGENT;
	}
}
