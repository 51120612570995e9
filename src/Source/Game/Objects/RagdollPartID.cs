namespace Source.Game.Objects
{
	/// <summary>
	/// An enum representing the various
	/// parts of the ragdoll.
	/// </summary>
	public enum RagdollPartID
	{
		/// <summary>
		/// GibCount is 6, the number of parts listed before it, so it works as a count rather than
		/// a part.
		/// </summary>
		Torso = 0, Head = 1, LeftArm = 2, LeftLeg = 3, RightLeg = 4, RightArm = 5, GibCount = 6
	}
}
