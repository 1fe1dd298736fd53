namespace DTXEditor.Source
{
	/// <summary>
	/// Channels that the editor tells apart by name, numbered as the lane table gives them.
	/// </summary>
	public enum EChannel
	{
		BGM = 1,
		BPM = 3,
		BPMEx = 8,
		HiHatOpen = 27,
		LinkLineB = 74,
		LinkLineS = 75,
		LeftRightHand = 76,
		SoftHeavySound = 77,
		Movie = 84,
		StickDirection = 238,
	}
}
