namespace NorviRio.Core
{
	/// <summary>
	/// A mode and map players can vote for as the next round.
	/// </summary>
	public struct MapVoteCandidate
	{
		public int ModeID;
		public int MapID;
	}
}
