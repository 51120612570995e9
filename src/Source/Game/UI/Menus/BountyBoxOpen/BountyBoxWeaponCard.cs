/*
 * Wraps a weapon card together with its own animator so the bounty box open view can place that
 * animator in its animation link; Populate forwards the weapon to the inner card.
 */
using SBM;
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxWeaponCard : SBMBehaviour
    {
        [SerializeField] private WeaponCard _weaponCard;

        [SerializeField] private Animator _animator;
        public Animator Animator { get { return _animator; } }

        protected override void Awake()
        {
            base.Awake();

            if (_animator == null)
            {
                LogError("_animator is null!");
            }

            if (_weaponCard == null)
            {
                LogError("_weaponCard is null!");
            }
        }

        public void Populate(Weapon weapon)
        {
            if(_weaponCard != null)
            {
                _weaponCard.SetWeapon(weapon);
            }
        }
    }
}
