using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Core.ZalbenexClientService
{
	/// <summary>
	/// What the client learns about a kill: the weapon, the projectile, the killer's streak and where the shot came from.
	/// </summary>
	public sealed class KillInfo
	{
		public Weapon Weapon;
		public uint? ProjectileID;
		public ushort InstigatorsKillStreak;
		public Vector2 Offset;
	}
}
