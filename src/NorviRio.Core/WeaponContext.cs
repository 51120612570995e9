/*
 * Tracks one weapon's ammo, overheat and regeneration, and turns trigger input into queued
 * projectile launch data. Reset(Weapon) picks a charge, burst or full-auto trigger from the weapon
 * data and refills ammo; the trigger then calls back into this object as its ammo source. Each
 * Update counts down the regen delay, advances the trigger, and passes every shot the trigger
 * queued to Shoot. Shoot adds WeaponQueuedProjectile entries with spread, force and a scheduled
 * time. Callers drain those entries with DequeueProjectile once network time reaches each one's
 * scheduled time. Weapon timings are milliseconds, scaled by 0.001 to seconds.
 */
using System.Collections.Generic;
using NorviRio.Core.Utils;
using Neon.Core;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
    public class WeaponContext : IAmmoSource
    {
        /// <summary>
        /// Extra launch delay in seconds, added to client shots when round-trip time is over 150.
        /// </summary>
        public const float SHOT_DELAY_COMPENSATION = 0.1f;

        int _ammoRemaining;
        /// <summary>
        /// Fractional ammo built up during regeneration. AmmoRemaining is set to its truncated
        /// value.
        /// </summary>
        float _curAmmoRegenAmount;
        bool _isOverheated; //cooling down
        bool _isRegen;
        float _regenTimer;
        Weapon _weaponInfo;
        /// <summary>
        /// Network time of the last local ammo change. UpdateAmmo compares against it to reject
        /// older values.
        /// </summary>
        double _lastUpdatedAmmo;

        NorviRioCore _gameInstance;
        IAimingEntity _heldByEntity;
        Queue<WeaponQueuedProjectile> _fireQueue;

        BaseTriggerBehavior _triggerBehavior;
        float _multiplier;
        IRandom _rng;

        public WeaponContext(NorviRioCore game, IAimingEntity heldBy, IRandom rng)
        {
            _rng = rng;
            _gameInstance = game;
            _heldByEntity = heldBy;
            _fireQueue = new Queue<WeaponQueuedProjectile>();
            _ammoRemaining = 0;
            _isOverheated = false;
            _isRegen = false;
            _regenTimer = 0.0f;
            _multiplier = 1.0f;
            _triggerBehavior = null;
        }

        public Weapon WeaponInfo => _weaponInfo;
        public int AmmoRemaining => _ammoRemaining;

        /// <summary>
        /// Regenerated ammo as a fraction of a full magazine. It is 0 when not regenerating or when
        /// no weapon is set.
        /// </summary>
        public float ChargeAmount
        {
            get
            {
                if (!_isRegen)
                {
                    return 0f;
                }

                if (_weaponInfo == null)
                {
                    return 0f;
                }

                return _curAmmoRegenAmount / _weaponInfo.Ammo;
            }
        }

        /// <summary>
        /// True once regeneration has started and its delay has run out.
        /// </summary>
        public bool IsRecharging => _isRegen && _regenTimer <= 0;

        public bool IsOverheated
        {
            get { return _isOverheated; }
            set { _isOverheated = value; }
        }

        public bool IsOneShot => _weaponInfo.Ammo == 1;

        public float Multiplier
        {
            get { return _multiplier; }
            // The value is passed to the current trigger, so firing intervals scale together with
            // the regen delays and rates here.
            set
            {
                _multiplier = value;
                if (_triggerBehavior != null)
                {
                    _triggerBehavior.Multiplier = value;
                }
            }
        }

        public double LastUpdatedAmmoTime => _lastUpdatedAmmo;

        public void SetFire(bool isFiring)
        {
            if (_triggerBehavior == null)
            {
                return;
            }

            _triggerBehavior.SetFiringState(isFiring);
        }

        public void Reset(Weapon weaponInfo)
        {
            _weaponInfo = weaponInfo;

            // A positive ShootRelease selects the charge trigger even when the weapon also has a
            // burst amount.
            if (weaponInfo.ShootRelease > 0)
            {
                // A new trigger starts with multiplier 1; only the Multiplier setter passes
                // _multiplier on. With ShootDelay 200 and ShootRelease 800, the charge trigger
                // needs 0.2 s, is fully charged at 0.8 s and fires by itself at 1.2 s.
                _triggerBehavior = new ChargeTriggerBehavior(this)
                {
                    MinCharge = weaponInfo.ShootDelay * 0.001f,
                    MaxCharge = weaponInfo.ShootRelease * 0.001f,
                    MaxRelease = 1.5f * (weaponInfo.ShootRelease * 0.001f),
                    FiringInterval = _weaponInfo.ShootInterval * 0.001f
                };
            }
            else if (weaponInfo.BurstAmount > 1)
            {
                _triggerBehavior = new BurstTriggerBehavior(this)
                {
                    BurstAmount = _weaponInfo.BurstAmount,
                    BurstInterval = _weaponInfo.BurstInterval * 0.001f,
                    FiringInterval = _weaponInfo.ShootInterval * 0.001f
                };
            }
            else
            {
                _triggerBehavior = new FullAutoTriggerBehavior(this)
                {
                    FiringInterval = _weaponInfo.ShootInterval * 0.001f
                };
            }

            Reset();
        }

        /// <summary>
        /// Needs the weapon and trigger already set by Reset(Weapon). It refills the magazine,
        /// drops pending projectiles and stamps the ammo time.
        /// </summary>
        public void Reset()
        {
            _fireQueue.Clear();
            _ammoRemaining = _weaponInfo.Ammo;
            _isOverheated = false;
            _isRegen = false;
            _regenTimer = 0.0f;
            _lastUpdatedAmmo = _gameInstance.Engine.NetworkTime;
            _triggerBehavior.Reset();
        }

        public void Update(float dt)
        {
            if (_weaponInfo == null)
            {
                return;
            }

            // Once the regen delay has run out, AmmoRegen runs every frame until the magazine is
            // full.
            if (_isRegen)
            {
                _regenTimer -= dt;
                if (_regenTimer <= 0.0f)
                {
                    AmmoRegen(dt);
                }
            }

            //trigger behavior
            _triggerBehavior.Update(dt);
            float charge;
            // Every shot the trigger queued this frame goes through Shoot. Shoot also restarts the
            // regen delay, so steady firing keeps postponing regeneration.
            while (_triggerBehavior.DequeueProjectile(out charge))
            {
                Shoot(charge);
            }
        }

        public bool DequeueProjectile(out WeaponQueuedProjectile projectileInfo)
        {
            if (_fireQueue.Count > 0)
            {
                // Only the head entry is checked, so entries come out in queue order. Non-client
                // entries carry time 0 and are ready at once.
                if (_gameInstance.Engine.NetworkTime >= _fireQueue.Peek().ScheduledFireTime)
                {
                    projectileInfo = _fireQueue.Dequeue();
                    return true;
                }
            }

            projectileInfo = new WeaponQueuedProjectile();
            return false;
        }

        public bool HasAmmo()
        {
            return _ammoRemaining > 0;
        }

        public void ConsumeAmmo()
        {
            _ammoRemaining -= 1;
            _lastUpdatedAmmo = _gameInstance.Engine.NetworkTime;
        }

        public bool UpdateAmmo(int newAmmo, double timestamp)
        {
            // Equal timestamps are accepted, and the return value tells the caller whether the new
            // value was applied. The stored ammo time is not changed here.
            if (timestamp >= _lastUpdatedAmmo)
            {
                _ammoRemaining = newAmmo;
                return true;
            }

            return false;
        }

        //Logically handle regen timing, this will get called every frame though
        private void AmmoRegen(float dt)
        {
            if (_ammoRemaining < _weaponInfo.Ammo)
            {
                // An overheated weapon refills completely in one step once its longer delay has
                // passed.
                if (_isOverheated)
                {
                    _isOverheated = false;
                    _ammoRemaining = _weaponInfo.Ammo;
                }
                else
                {
                    // The rate is one round per ShootCooldown (converted to seconds, times the
                    // multiplier). With 250 ms and multiplier 1, a 0.1 s frame adds 0.4 rounds.
                    _curAmmoRegenAmount += ((1.0f / (_weaponInfo.ShootCooldown * 0.001f * _multiplier)) * dt);

                    if (_curAmmoRegenAmount >= _weaponInfo.Ammo)
                    {
                        _curAmmoRegenAmount = _weaponInfo.Ammo;
                    }

                    // Because of truncation, the visible count only rises once a whole round has
                    // built up.
                    _ammoRemaining = (int) _curAmmoRegenAmount;
                }

                _lastUpdatedAmmo = _gameInstance.Engine.NetworkTime;
            }
            else
            {
                // A full magazine ends regeneration.
                _isRegen = false;
            }
        }

        bool Shoot(float charge)
        {
            // A zero charge, which the charge trigger produces for a release exactly at MinCharge,
            // launches nothing but still restarts regeneration below.
            if (charge > 0.0f)
            {
                var shootShotgun = _weaponInfo.ShootAmount > 1;
                var numShots = shootShotgun ? _weaponInfo.ShootAmount : 1;

                float inAccuracySeed = (float) _rng.NextDouble() - 0.5f;

                for (int i = 0; i < numShots; i++)
                {
                    float angleOffset;
                    if (shootShotgun)
                    {
                        // Shotgun pellets are spread evenly around the aim: with 3 pellets and
                        // inaccuracy 10, the offsets are -10, 0 and 10. Single shots instead use a
                        // random offset within half the inaccuracy either side.
                        angleOffset = _weaponInfo.ShootInAccuracy * (0.5f + i - (numShots / 2.0f));
                    }
                    else
                    {
                        angleOffset = _weaponInfo.ShootInAccuracy * inAccuracySeed;
                    }

                    // Calculate shoot sway based on speed indicator
                    if (_weaponInfo.ShootSway > 0)
                    {
                        // Sway grows with the holder's speed and reuses the same random seed for
                        // every pellet in this shot.
                        angleOffset += inAccuracySeed * _heldByEntity.Velocity.Magnitude * _weaponInfo.ShootSway / 400;
                    }

                    // Force is interpolated from ForceBase at charge 0 to Force at charge 1, then
                    // scaled by the game config.
                    float force = _weaponInfo.ForceBase + charge * (_weaponInfo.Force - _weaponInfo.ForceBase);
                    force *= _gameInstance.Config.WeaponForceScale;
                    float shootAngle;
                    var shootPos = _heldByEntity.GetShootPos(_weaponInfo, out shootAngle);

                    float fireDelay = 0;

                    if (_gameInstance.Engine.ContextType == Neon.Core.GameEngine.GameContext.Client && _gameInstance.Engine.ClientContext.RTT > 150)
                        fireDelay = SHOT_DELAY_COMPENSATION;

                    // Client shots are scheduled at current network time plus any delay. Other
                    // contexts use 0, so their entries dequeue immediately.
                    _fireQueue.Enqueue(new WeaponQueuedProjectile
                    {
                        AngleOffset = angleOffset,
                        Force = force,
                        ShootAngle = shootAngle,
                        ShootPos = shootPos,
                        ScheduledFireTime = _gameInstance.Engine.ContextType == Neon.Core.GameEngine.GameContext.Client ? _gameInstance.Engine.NetworkTime + fireDelay : 0
                    });
                }
            }

            //overheat?
            if (_weaponInfo.WeaponTypeID > 0 && _weaponInfo.WeaponType.IsPrimary && _ammoRemaining == 0)
            {
                // Emptying a primary weapon overheats it, which selects the long refill delay
                // below.
                _isOverheated = true;
            }

            // Regeneration restarts from the current ammo count.
            _curAmmoRegenAmount = _ammoRemaining;
            _isRegen = true;

            if (_weaponInfo.WeaponTypeID > 0 && _weaponInfo.WeaponType.IsPrimary)
            {
                if (IsOneShot)
                {
                    // One-shot primaries wait ShootInterval. Overheated primaries wait a full
                    // magazine's worth of ShootCooldown; for example, 10 rounds at 250 ms gives
                    // 2.5 s. Other primaries and all secondaries wait ShootCooldownDelay.
                    _regenTimer = _weaponInfo.ShootInterval * _multiplier;
                }
                else if (_isOverheated)
                {
                    _regenTimer = _weaponInfo.Ammo * _weaponInfo.ShootCooldown * _multiplier;
                }
                else
                {
                    _regenTimer = _weaponInfo.ShootCooldownDelay * _multiplier;
                }
            }
            else
            {
                //secondaries
                _regenTimer = _weaponInfo.ShootCooldownDelay * _multiplier;
            }

            // Every delay set above is in milliseconds until this conversion.
            _regenTimer *= 0.001f; //ms to seconds
            return true;
        }
    }
}
