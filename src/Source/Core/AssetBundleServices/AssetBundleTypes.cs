/*
 * Holds the lowercase bundle name for each content category as a static string, so callers share
 * the same string instances instead of building new ones; Avatars maps to the name "characters".
 */
namespace Source.Core.AssetBundleServices
{
	public static class AssetBundleTypesStrings
	{
		public static readonly string Invalid = "Invalid";
		public static readonly string Arenas = "arenas";
		public static readonly string Weapons = "weapons";
		public static readonly string Perks = "perks";
		public static readonly string Badges = "badges";
		public static readonly string Challenges = "challenges";
		public static readonly string Bounties = "bounties";
		public static readonly string Avatars = "characters";
		public static readonly string Ranks = "ranks";
		public static readonly string Audio = "audio";
		public static readonly string VFX = "vfx";
		public static readonly string Pickups = "pickups";
		public static readonly string Illustrations = "illustrations";
		public static readonly string Atlas = "atlas";
		public static readonly string Data = "data";
		public static readonly string HR = "hr";
		public static readonly string LR = "lr";
		public static readonly string Store = "store";
	}
}
