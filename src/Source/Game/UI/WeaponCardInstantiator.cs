/*
 * Spawns one WeaponCard from the injected factory during Initialize, parents it under this object
 * and shows or hides it according to _displayOnInit. On destroy it gives the card back to the
 * factory.
 */
using SBM;
using SBM.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI
{
    public sealed class WeaponCardInstantiator : SBMBehaviour, IInitialize
    {
        private WeaponCardFactory _weaponCardFactory = null;

        private WeaponCard _weaponCardView = null;

        [SerializeField]
        private bool _displayOnInit = false;

        [Inject]
        public WeaponCardFactory WeaponCardFactory { get { return _weaponCardFactory; } set { _weaponCardFactory = value; } }

        public void Initialize()
        {
            _weaponCardView = _weaponCardFactory.Spawn();
            // Passing false keeps the card's local position, rotation and scale relative to the
            // new parent.
            _weaponCardView.Transform.SetParent(Transform, false);
            _weaponCardView.Display(_displayOnInit);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _weaponCardFactory.Despawn(_weaponCardView);
        }
    }
}
