#region Using Statements
using SBM;
using UnityEngine;
#endregion

namespace Source.Game.Objects
{
    /// <summary>
    /// Used when a ragdoll dies during jetpack swimming
    /// </summary>
    public class JetpackDeath : SBMBehaviour
    {
        [SerializeField]
        private FixedJoint _joint;

        public FixedJoint Joint
        {
            get => _joint;
            set => _joint = value;
        }
    }
}
