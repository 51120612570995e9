/*
 * Runs a short-lived damage zone on the server. OnStart records the spawn time and puts the last
 * damage time far in the past. OnServerUpdate then despawns the entity once Lifetime has passed.
 * Until then, every DamageInterval seconds it sends a DamageMessage to each living, damageable,
 * movable entity within Radius.
 */
using NorviRio.Data;
using Source.Core.WebServices.Data;
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core.Server;
using System.Collections.Generic;

namespace NorviRio.Core
{
	public class FlameEntity : PropEntity<FlameEntity, PropEntityNetState>, IOwnableEntity
	{
		/// <summary>
		/// Seconds between damage pulses; 0.25 gives about four pulses a second, roughly 20 over
		/// the default 5 second Lifetime.
		/// </summary>
		public float DamageInterval = 0.25f;
		public float Heat = 0.2f;
		public float Lifetime = 5f;
		public float Radius = 1f;
		public int BaseDamage;

		private double _spawnTime;
		private double _dmgTime;
		private List< IDamageable > _tempDamageList = new List<IDamageable>();

		public BasePlayerController Owner { get; set; }
		public Weapon WeaponInfo { get; set; }

		public FlameEntity()
		{
		}

		public override int GetUpdatePriority( IServerClient client )
		{
			return -1;
		}

		public override void OnStart()
		{
			base.OnStart();

			_spawnTime = Engine.NetworkTime;
			// With -100, the check NetworkTime >= -100 + DamageInterval passes on the first server
			// update, so the flame damages at once.
			_dmgTime = -100;
		}	

		public override void Reset()
		{
			base.Reset();
			WeaponInfo = null;
		}

		public override void OnServerUpdate( float dt )
		{
			base.OnServerUpdate( dt );

			// The lifetime check runs before the damage check, so nothing is damaged on the tick
			// the flame expires.
			if ( Engine.NetworkTime >= _spawnTime + Lifetime )
			{
				Engine.ServerContext.Despawn( this );
				Destroy();
				return;
			}

			if ( Engine.NetworkTime >= _dmgTime + DamageInterval )
			{
				// Set to the current time rather than advanced by DamageInterval. Pulses therefore
				// follow frame timing: a pulse at 0.26 is followed by the next at 0.51 or later.
				_dmgTime = Engine.NetworkTime;
				// The list is reused across pulses and emptied here first.
				_tempDamageList.Clear();
				GameInstance.GetEntitiesOfType< IDamageable, IMoveableEntity >( _tempDamageList );

				for ( int i = 0; i < _tempDamageList.Count; i++ )
				{
					// actors may be untargetable + invincible
					if ( !_tempDamageList[i].CanTakeDamage )
						continue;

					if ( !_tempDamageList[i].IsAlive )
						continue;

					var delta = (_tempDamageList[i] as IMoveableEntity).Position - Position;
					var sqrMag = delta.SquareMagnitude;

					// Comparing squared lengths avoids a square root; with Radius 1, anything at
					// distance 1 or less is hit.
					if ( sqrMag <= Radius * Radius )
					{
						_tempDamageList[i].ReceiveMessage( new DamageMessage( BaseDamage, 0f, Heat, false, Owner, null, WeaponInfo, Vector2D.Zero ) );
					}
				}
			}
		}

		public override CloneType CloneEntity<CloneType>()
		{
			var clone = base.CloneEntity<CloneType>();

			// Only the tuning fields are copied; Owner and WeaponInfo are not set on the clone
			// here.
			clone.BaseDamage = BaseDamage;
			clone.DamageInterval = DamageInterval;
			clone.Heat = Heat;
			clone.Lifetime = Lifetime;
			clone.Radius = Radius;

			return clone;
		}
	}
}
