namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// The kinds of asset bundles the game ships; AssetBundleUtility turns them into bundle names
	/// </summary>
	public enum AssetBundleType
	{
		arenas,
		weapons,
		perks,
		badges,
		challenges,
		bounties,
		avatars,
		ranks,
		audio,
		vfx,
		pickups,
		illustrations,
		atlas,
		data,
		hr,
		lr
	}
}
