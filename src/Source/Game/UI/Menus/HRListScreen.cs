/*
 * Holds serialized position, Euler rotation and scale values. By default the rotation is 90
 * degrees about Y and the scale is a uniform 450.
 */
using UnityEngine;

using SBM.DependencyInjection;

using Source.Core.WebServices;
using Source.Game.UI.Signals;
using Source.Game.UI.Overlay;
using Source.Core.Settings;

namespace Source.Game.UI.Menus
{
    [System.Serializable]
    public class HRListPlacement
    {
        [SerializeField] private Vector3 _position;
        [SerializeField] private Vector3 _rotation = Vector3.up * 90;
        [SerializeField] private Vector3 _scale = Vector3.one * 450;

        public Vector3 Position => _position;
        /// <summary>
        /// Converts the stored Euler degrees to a Quaternion on every read.
        /// </summary>
        public Quaternion Rotation => Quaternion.Euler(_rotation);
        public Vector3 Scale => _scale;
    }
}
