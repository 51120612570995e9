/*
 * A generic base for props that keeps a position and angle and mirrors them into and out of
 * network state. GetEntityState writes them into the outgoing state, SetEntityState copies them
 * back from a received one, and both steps are skipped when a subclass turns
 * AutoSerializePositionAngle off. Reset zeroes the transform and visual ID, so pooled instances
 * start clean.
 */
using ContainedData = NorviRio.Data.PropEntityNetState;

using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.Server;
using Neon.Core.Utils;
using Neon.Core.IO;

using Source.Core.WebServices;
using Source.Core.WebServices.Data;

using NorviRio.Core.Pathfinding;
using NorviRio.Data;
using Newtonsoft.Json;


namespace NorviRio.Core
{
    /// <summary>
    /// Abstract class for static or slow moving props
    /// </summary>
    public abstract class PropEntity<T, U> : LogicalEntity<T, U>
        where T : PropEntity<T, U>, new()
        where U : ContainedData, new()
    {
        /// <summary>
        /// World units are converted to pixels at 64 pixels per unit; UNITS_PER_PIXEL is the
        /// inverse.
        /// </summary>
        public const float PIXELS_PER_UNIT = 64f;
        public const float UNITS_PER_PIXEL = 1f / PIXELS_PER_UNIT;

        /// <summary>
        /// ID of the associated visual asset ID (registered on the client)
        /// </summary>
        public int VisualID { get; set; }

        private Vector2D _position;
        private float _angle;

        /// <summary>
        /// Position and Angle are left out of JSON because they travel through entity state
        /// instead.
        /// </summary>
        [JsonIgnore]
        public virtual Vector2D Position
        {
            get => _position;
            set => _position = value;
        }
        [JsonIgnore]
        public virtual float Angle
        {
            get => _angle;
            set => _angle = value;
        }
        /// <summary>
        /// Subclasses that sync their transform in another way return false to skip both reads and
        /// writes here.
        /// </summary>
        protected virtual bool AutoSerializePositionAngle => true;

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);

            // Send position and angle
            if (AutoSerializePositionAngle)
            {
                state.PosX = _position.X;
                state.PosY = _position.Y;
                // The angle is wrapped only when sent, and the stored _angle is left unchanged.
                state.Angle = MathUtils.WrapAngle(_angle);
            }

            return state;
        }

        public override void SetEntityState(U state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

            if (AutoSerializePositionAngle)
            {
                // Set position, angle
                _position.X = state.PosX;
                _position.Y = state.PosY;
                // The received angle is stored as sent, with no extra wrapping on this side.
                _angle = state.Angle;
            }
        }

        public override void Reset()
        {
            base.Reset();

            _position.X = 0f;
            _position.Y = 0f;
            _angle = 0f;
            // Clears the visual ID along with the transform.
            VisualID = 0;
        }
    }
}
