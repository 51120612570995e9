using Neon.Core.GameEngine;
using Neon.Core.Utils;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>Adds health to a character (health pickup).</summary>
	public struct FillHealthMessage
	{
		public int Amount;
	}

	/// <summary>Adds shields to a character (shield pickup).</summary>
	public struct FillShieldsMessage
	{
		public int Amount;
	}

	/// <summary>Adds perk charge to a character's owner (perk charge pickup).</summary>
	public struct FillPerkChargeMessage
	{
		public float Amount;
	}

	/// <summary>Gives a character double damage for a time (seconds).</summary>
	public struct DoubleDamageMessage
	{
		public float Duration;
	}

	/// <summary>Makes a character invisible for a time (seconds).</summary>
	public struct InvisibilityMessage
	{
		public float Duration;
	}

	/// <summary>Tells a character it picked up the bomb.</summary>
	public struct GrabBombMessage
	{
	}

	/// <summary>Tells the game mode a character dropped the bomb.</summary>
	public struct DropBombMessage
	{
		public CharacterEntity DropFromPawn;
		public Vector2D Velocity;
	}

	/// <summary>Tells the game mode a character picked up the bomb.</summary>
	public struct PlayerGrabbedBombMessage
	{
		public CharacterEntity Character;
	}

	/// <summary>Tells the game mode a character brought the bomb to a capture point.</summary>
	public struct PlayerCapturedBombMessage
	{
		public CharacterEntity Character;
		public BombCapturePointEntity CapturePoint;
	}

	/// <summary>
	/// A player's death as the game mode and the medals see it.
	/// </summary>
	public struct PlayerDeathInfo
	{
		public BasePlayerController Victim;
		public BasePlayerController Instigator;
		public ProjectileEntity Projectile;
		public Weapon WeaponInfo;
	}

	/// <summary>
	/// A kill in a player's recent kill list.
	/// </summary>
	public struct PlayerKillInfo
	{
		public GameEntityReference<BasePlayerController> Victim;
		public Weapon Weapon;
	}

	/// <summary>
	/// How a player's bounty ended.
	/// </summary>
	public struct BountyResult
	{
		public int UserID;
		public bool WonBounty;
		public BountyLostStatus LostStatus;
	}

	/// <summary>
	/// A pickup spawn point's state: the pickup it spawned and when it spawns next.
	/// </summary>
	public struct ItemSpawner
	{
		public ItemSpawnAnchor SourceAnchor;
		public GameEntityReference<PickupBase> ItemRef;
		public double TimerStarted;
		public double ScheduledSpawnTime;
		public bool HadPickup;
	}

	/// <summary>
	/// A shot a weapon has fired and the holder has yet to spawn.
	/// </summary>
	public struct WeaponQueuedProjectile
	{
		public Vector2D ShootPos;
		public float ShootAngle;
		public float AngleOffset;
		public float Force;
		public double ScheduledFireTime;
	}
}
