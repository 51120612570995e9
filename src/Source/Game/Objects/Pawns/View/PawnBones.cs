/*
 * Exposes four bone transforms set in serialized fields through the IPawnBones interface, and
 * checks on Awake that each one was assigned, logging an error with the GameObject name for every
 * one left empty.
 */
using SBM;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    public sealed class PawnBones : SBMBehaviour, IPawnBones
    {
        #region Serialized Fields
        
        [SerializeField] private Transform _hips;
        [SerializeField] private Transform _prop1;
        [SerializeField] private Transform _prop2;
        [SerializeField] private Transform _backpack;

        #endregion

        #region Public Properties

        public Transform Hips => _hips;

        public Transform Prop1 => _prop1;

        public Transform Prop2 => _prop2;

        public Transform Backpack => _backpack;

        #endregion

        #region Implementation of SBMBehaviour

        protected override void Awake()
        {
            base.Awake();

            // The four checks are independent, so a prefab missing several references logs one
            // error per missing bone. They only log, so the properties can still return null
            // afterwards.
            if (_hips == null)
            {
                LogError("Hip reference not set! GameObject: {0}", name);
            }

            if (_prop1 == null)
            {
                LogError("Prop 1 reference not set! GameObject: {0}", name);
            }

            if (_prop2 == null)
            {
                LogError("Prop 2 reference not set! GameObject: {0}", name);
            }

            if (_backpack == null)
            {
                LogError("Backpack reference not set! GameObject: {0}", name);
            }
        }

        #endregion
    }
}
