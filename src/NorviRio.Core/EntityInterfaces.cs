using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Utils;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// An entity that belongs to a game instance and receives its messages.
	/// </summary>
	public interface ILogicalEntity
	{
		void InitEntity(NorviRioCore game);
		void SendMessage<M>(M message);
	}

	/// <summary>
	/// An entity owned by a player.
	/// </summary>
	public interface IOwnableEntity
	{
		BasePlayerController Owner { get; }
	}

	/// <summary>
	/// An entity with a position and a velocity.
	/// </summary>
	public interface IMoveableEntity : INetworkedEntity
	{
		Vector2D Position { get; }
		Vector2D Velocity { get; }
	}

	/// <summary>
	/// An entity that aims and fires weapons.
	/// </summary>
	public interface IAimingEntity
	{
		Vector2D Velocity { get; }
		Vector2D GetShootPos(Weapon weaponInfo, out float angle);
	}

	/// <summary>
	/// An entity that can be moved back to a past time for lag compensation, and restored.
	/// </summary>
	public interface IRewindableEntity : IRewindable
	{
	}

	/// <summary>
	/// An entity a player controls with input.
	/// </summary>
	public interface IPlayableEntity : ILogicalEntity, IMoveableEntity, IRewindableEntity, IOwnableEntity
	{
		float Angle { get; }
		bool DisableRewinding { get; set; }
		int InputQueueCount { get; }
		void AddForce(Vector2D force);
		void ServerHandleInput(DataReader reader);
		void ProcessInput(PlayerInputState input, float dt);
		void OnControlBegin(BasePlayerController controller);
		void OnControlEnd(BasePlayerController controller);
	}

	/// <summary>
	/// Something with health.
	/// </summary>
	public interface IDamageable : IMessageHandler<DamageMessage>
	{
		event TookDamageHandler OnTookDamage;
		bool IsAlive { get; }
		bool CanTakeDamage { get; }
		double TimeDied { get; }
		float HealthPercent { get; }
		bool IsFullHealth { get; }
	}

	/// <summary>
	/// Something with shields.
	/// </summary>
	public interface IShieldable
	{
		float ShieldPercent { get; }
		bool IsFullShields { get; }
	}

	/// <summary>
	/// Something bots pick as a target.
	/// </summary>
	public interface ITargetable
	{
		TargetSlotManager SlotManager { get; }
		float TotalAggro { get; set; }
	}

	/// <summary>
	/// Something that flies on fuel.
	/// </summary>
	public interface IFlyingEntity
	{
		float CurrentFuelPercent { get; }
		bool IsGrounded { get; }
	}

	/// <summary>
	/// Something that holds weapons.
	/// </summary>
	public interface IWeaponHolder
	{
		Weapon EquippedWeaponInfo { get; }
	}

	/// <summary>
	/// Something that dies and respawns.
	/// </summary>
	public interface IRespawnable
	{
	}

	/// <summary>
	/// Something that charges perks from pickups.
	/// </summary>
	public interface IPerkCharger
	{
		bool CanChargePerk { get; }
	}

	/// <summary>
	/// A fired projectile.
	/// </summary>
	public interface IProjectile
	{
	}

	/// <summary>
	/// Where a weapon's trigger takes its ammunition from.
	/// </summary>
	public interface IAmmoSource
	{
		bool HasAmmo();
		void ConsumeAmmo();
	}

	/// <summary>
	/// Raised when something takes damage.
	/// </summary>
	public delegate void TookDamageHandler(DamageMessage damage);

	/// <summary>
	/// Raised on the client when a projectile explodes.
	/// </summary>
	public delegate void ProjectileExplodeHandler(ProjectileExplodeCause cause, Vector2D normal);

	/// <summary>
	/// Raised on the client when a projectile bounces.
	/// </summary>
	public delegate void ProjectileBounceHandler(Vector2D normal);

	/// <summary>
	/// Raised when a player is awarded score (an action or a medal).
	/// </summary>
	public delegate void AwardScoreHandler(BasePlayerController player, BasePlayerController affected, ScoreType scoreType, ScoreActionType actionType, int value);

	public delegate void PredictedProjectileCreateHandler(ProjectileEntity projectile);
	public delegate void PredictedProjectileDestroyHandler(ProjectileEntity projectile);
	public delegate void PredictedProjectileReplaceHandler(ProjectileEntity oldProjectile, ProjectileEntity newProjectile);
}
