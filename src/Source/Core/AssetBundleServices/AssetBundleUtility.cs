/*
 * Turns an AssetBundleType, and for some types an asset name, into the bundle name that the
 * service looks up. Illustrations and atlas bundles are split per asset, while every other type is
 * one bundle per type. NonAllocToString maps each enum value to a shared string.
 */
using System;

using UnityEngine;

namespace Source.Core.AssetBundleServices
{
	public static class AssetBundleUtility
	{
		public static readonly string AssetBundleManifestName		= "AssetBundleManifest";

		private static readonly string AssetBundleFormat						= "{0}_{1}";

		/// <summary>
		/// All three projectile and effect names resolve to the vfx bundle name.
		/// </summary>
		public static readonly string ProjectileAssetBundle						= AssetBundleType.vfx.NonAllocToString();
		public static readonly string ExplosionsAssetBundle						= AssetBundleType.vfx.NonAllocToString();
		// also in vfx currently
		public static readonly string SpecialWeaponProjectilesAssetBundle		= AssetBundleType.vfx.NonAllocToString();

		/// <summary>
		/// For illustrations and atlas, the type and the lowercased asset are joined with an
		/// underscore, so atlas with "Icons" gives "atlas_icons"; other types ignore the asset, so
		/// weapons gives "weapons".
		/// </summary>
		public static string GetAssetBundleName(AssetBundleType type, string asset)
		{
			string result = String.Empty;

			if (type == AssetBundleType.illustrations || type == AssetBundleType.atlas)
			{
				result = string.Format(AssetBundleFormat, type.NonAllocToString(), asset.ToLower());
			}
			else
			{
				result = type.NonAllocToString();
			}

			return result;
		}

		/// <summary>
		///  Alternative for Enum ToString() which creates garbage
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static string NonAllocToString( this AssetBundleType type )
		{
			string result = String.Empty;

			switch (type)
			{
				case AssetBundleType.arenas: { result = AssetBundleTypesStrings.Arenas; break; }
				case AssetBundleType.atlas: { result = AssetBundleTypesStrings.Atlas; break; }
				case AssetBundleType.audio: { result = AssetBundleTypesStrings.Audio; break; }
				case AssetBundleType.avatars: { result = AssetBundleTypesStrings.Avatars; break; }
				case AssetBundleType.badges: { result = AssetBundleTypesStrings.Badges; break; }
				case AssetBundleType.bounties: { result = AssetBundleTypesStrings.Bounties; break; }
				case AssetBundleType.challenges: { result = AssetBundleTypesStrings.Challenges; break; }
				case AssetBundleType.illustrations: { result = AssetBundleTypesStrings.Illustrations; break; }
				case AssetBundleType.pickups: { result = AssetBundleTypesStrings.Pickups; break; }
				case AssetBundleType.perks: { result = AssetBundleTypesStrings.Perks; break; }
				case AssetBundleType.ranks: { result = AssetBundleTypesStrings.Ranks; break; }
				case AssetBundleType.vfx: { result = AssetBundleTypesStrings.VFX; break; }
				case AssetBundleType.weapons: { result = AssetBundleTypesStrings.Weapons; break; }
				case AssetBundleType.data: { result = AssetBundleTypesStrings.Data; break; }
				case AssetBundleType.hr: { result = AssetBundleTypesStrings.HR; break; }
				case AssetBundleType.lr: { result = AssetBundleTypesStrings.LR; break; }
				// Any value without a case here yields the "Invalid" name.
				default: { result = AssetBundleTypesStrings.Invalid; break; }
			}

			return result;
		}
	}
}
