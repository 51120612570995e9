namespace NorviRio.Core
{
	/// <summary>
	/// Why a projectile exploded.
	/// </summary>
	public enum ProjectileExplodeCause
	{
		/// <summary>
		/// Values are implicit 0–4 in declaration order; reordering changes each cause's number.
		/// </summary>
		HitDamageable,
		HitStaticGeo,
		StickyExploded,
		Expired,
		Despawn,
	}
}
