namespace NorviRio.Core
{
	/// <summary>
	/// Why a bounty was lost (sent as one bit).
	/// </summary>
	public enum BountyLostStatus
	{
		BountyExpired = 0,
		BountyLeft = 1,
	}
}
