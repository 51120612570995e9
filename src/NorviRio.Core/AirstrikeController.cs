/*
 * Drops a fixed number of projectiles one at a time on a timer. Each is cloned from a template
 * entity looked up by name, placed along a horizontal line, and fired at one shared angle on
 * behalf of the instigator. The owner calls Tick repeatedly; each due Tick drops one projectile
 * and schedules the next one dropFrequency later.
 */
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
    public class AirstrikeController
    {
        NorviRioCore _gameInstance;
        Weapon _weapon;
        BasePlayerController _instigator;

        double _nextDropTime;
        float _dropFrequency;
        int _remainingProjectiles;
        float _projectileOffset;
        Vector2D _nextProjectilePos;
        float _angle;

        ProjectileEntity _projectileTemplate;

        public AirstrikeController(BasePlayerController instigator, NorviRioCore gameInstance, Weapon weapon, int numProjectiles, float dropFrequency,
            float projectileOffset, Vector2D startPos, float angle)
        {
            _gameInstance = gameInstance;
            _weapon = weapon;
            _instigator = instigator;
            _projectileTemplate = _gameInstance.Engine.EntityTable.FindByName<ProjectileEntity>("ProjectileTemplate");

            _dropFrequency = dropFrequency;
            // The first drop comes one interval after construction, not immediately.
            _nextDropTime = gameInstance.Engine.NetworkTime + dropFrequency;
            _nextProjectilePos = startPos;
            _remainingProjectiles = numProjectiles;
            _projectileOffset = projectileOffset;
            _angle = angle;
        }

        public BasePlayerController Instigator => _instigator;

        /// <summary>
        /// Returns false only when a drop is due and none remain, so the run ends one interval
        /// after the last drop. For example, 3 projectiles every 0.5 s starting at time 10 drop at
        /// 10.5, 11 and 11.5 and end at 12. At most one projectile drops per call.
        /// </summary>
        public bool Tick()
        {
            if (_gameInstance.Engine.NetworkTime >= _nextDropTime)
            {
                if (_remainingProjectiles <= 0)
                {
                    return false;
                }

                Drop();
            }

            return true;
        }

        void Drop()
        {
            _nextDropTime = _gameInstance.Engine.NetworkTime + _dropFrequency;
            _remainingProjectiles--;

            var proj = _gameInstance.Instantiate(_projectileTemplate);

            var shootPos = _nextProjectilePos;
            // Each later projectile is shifted along X by the offset; Y stays the same.
            _nextProjectilePos = _nextProjectilePos + new Vector2D(_projectileOffset, 0.0f);

            proj.Position = shootPos;
            proj.SetWeaponInfo(_weapon);
            proj.IsDoubleDamage = false;
            proj.Fire(_instigator, _angle, _weapon.Force, false, false);
        }
    }
}
