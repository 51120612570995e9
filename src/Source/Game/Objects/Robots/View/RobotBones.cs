using SBM;
using Source.Game.Objects.Pawns.View;
using UnityEngine;
using UnityEngine.Serialization;

using Object = UnityEngine.Object;

namespace Source.Game.Objects.Robots.View
{
    /// <summary>
    /// Instance of pawn attachment points needed for particular pawn bones.
    /// </summary>
    public sealed class RobotBones : SBMBehaviour, IPawnBones
    {
        [SerializeField]
        private Transform _prop1;

        [SerializeField]
        private Transform _prop2;

        /// <inheritdoc />
        public Transform Hips => null;

        /// <inheritdoc />
        public Transform Prop1 => _prop1;

        /// <inheritdoc />
        public Transform Prop2 => _prop2;

        /// <inheritdoc />
        public Transform Backpack => null;
    }
}
