/*
 * A flying drone variant of the sentry robot that roams the arena's navigation graph instead of
 * sitting on walls. Each server update either picks a new random destination node, biased towards
 * the current heading, and asks the pathfinder for a waypoint list, or steers towards the current
 * waypoint. Steering adds capped acceleration, a push away from nearby geometry found by a forward
 * sweep, and friction. Custom physics bounces the velocity off surfaces. If the current waypoint
 * stays out of sight too long, the destination is dropped so the next update plans a new route.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ContainedData = NorviRio.Data.SentryRobotNetState;

using Neon.Core.Utils;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Entities;

using NorviRio.Core.Pathfinding;


namespace NorviRio.Core
{
    /// <summary>
    /// Implementation of a flying, homing "drone" robot
    /// </summary>
    public class DroneRobot : SentryRobot
    {
        /// <summary>
        /// Time a waypoint may stay out of line of sight, measured against Engine.NetworkTime,
        /// before the drone gives up on its destination.
        /// </summary>
        public const float NO_LOS_NODE_TIMEOUT = 3f;

        /// <summary>
        /// Movement speed properties
        /// </summary>
        public float MovementSpeedMax = 10f;
        /// <summary>
        /// Maximum speed gained per unit of dt; the actual gain per update is also capped by how
        /// far the velocity along the waypoint direction is below MovementSpeedMax.
        /// </summary>
        public float MovementAccel = 5f;

        /// <summary>
        /// Destination node; null means a new one is chosen on the next server update.
        /// </summary>
        private GraphNode _pathTarget;
        private int _currentPathIdx;
        /// <summary>
        /// Heading towards the current waypoint, used to filter candidate destinations so the drone
        /// rarely turns back.
        /// </summary>
        private Vector2D _lastMoveDir;
        private double _lastNodeVisibleTime;

        private List<PathWaypoint> _path = new List<PathWaypoint>();
        /// <summary>
        /// Scratch list refilled by GetTargetCandidates before each random pick.
        /// </summary>
        private List<GraphNode> _tempCandidates = new List<GraphNode>();

        private Pathfinder _pathfinder;

        public DroneRobot() : base()
        { }

        protected override AwardKillType KillType
        {
            get { return AwardKillType.DroneDestroyed; }
        }

        public override INetworkedEntity Clone() => CloneEntity<DroneRobot>();
        public override CloneType CloneEntity<CloneType>()
        {
            CloneType clone = base.CloneEntity<CloneType>();

            DroneRobot other = clone as DroneRobot;
            // Copies the drone-specific tuning onto the clone after the base class has copied its
            // own fields.
            other.MovementSpeedMax = MovementSpeedMax;
            other.MovementAccel = MovementAccel;

            return clone;
        }

        public override void OnStart()
        {
            base.OnStart();

            _pathTarget = null;
            // The pathfinder is bound to the arena's nav graph at start, so OnStart must run
            // before any server update.
            _pathfinder = new Pathfinder(GameInstance.GameArena.NavGraph);

            // Drones are never ghosted
            _ghosted = false;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void Reset()
        {
            base.Reset();

            _path.Clear();
            _currentPathIdx = 0;
        }

        /// <summary>
        /// Drones take half of any applied force.
        /// </summary>
        public override void AddForce(Vector2D force) => base.AddForce(force * 0.5f);

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // With an empty nav graph there is nothing to pick from, and the random pick below
            // would fail.
            if (GameInstance.GameArena.NavGraph.Graph.Count == 0)
                return;

            // A new destination is chosen when there is none or the drone is within 2 units of it
            // (squared distance under 4).
            if (_pathTarget == null || (_pathTarget.Position - Position).SquareMagnitude < 2 * 2)
            {
                GetTargetCandidates();

                // GetTargetCandidates falls back to the whole graph, and the graph was checked to
                // be non-empty, so the list is never empty here.
                _pathTarget = _tempCandidates[GameInstance.RNG.Next(_tempCandidates.Count)];

                _path.Clear();
                _pathfinder.FindPath(Position, _pathTarget.Position, 1000f, _path);

                _currentPathIdx = 0;
                // An empty path clears the destination so another one is tried on the next update.
                if (_path.Count > 0)
                    _lastMoveDir = (_path[_currentPathIdx].Position - Position).Normalized;
                else
                    _pathTarget = null;

                // Restarts the line-of-sight timeout for the new route.
                _lastNodeVisibleTime = Engine.NetworkTime;
            }
            else if (_path.Count > 0)
            {
                Vector2D pathTarget = _path[_currentPathIdx].Position;
                if (_path[_currentPathIdx].IsGround)
                    pathTarget.Y += 1f;

                if (!CheckLOS(Position, pathTarget, false, out Vector2D hitNormal))
                {
                    // Losing sight only matters once NO_LOS_NODE_TIMEOUT has passed since the
                    // waypoint was last visible; brief occlusions are tolerated.
                    if (Engine.NetworkTime - _lastNodeVisibleTime >= NO_LOS_NODE_TIMEOUT)
                    {
                        _pathTarget = null;
                        return;
                    }
                }
                else
                    _lastNodeVisibleTime = Engine.NetworkTime;

                Vector2D delta = pathTarget - Position;
                Vector2D moveDir = delta.Normalized;

                float dot = Vector2D.Dot(_velocity, moveDir);
                // Only the shortfall below top speed along moveDir is added, capped by
                // MovementAccel * dt. For example, with dot 4, max 10, accel 5 and dt 0.1, the
                // result is min(6, 0.5) = 0.5. Above top speed this value is negative and slows
                // the drone.
                float addSpeed = MathUtils.Min(MovementSpeedMax - dot, MovementAccel * dt);

                if (_velocity.SquareMagnitude > float.Epsilon)
                {
                    Vector2D sweepStart = Position;
                    Vector2D sweepEnd = Position + _velocity.Normalized * 10f;
                    if (GameInstance.GameArena.SweepCircle(ref sweepStart, ref sweepEnd, CollisionRadius, -1, out RayHit2D hit))
                    {
                        // Obstacle avoidance grows quadratically as the hit gets closer within the
                        // 10-unit look-ahead. A hit at distance 5 gives a = 0.5, so the push is
                        // Normal * 1.25 * dt.
                        float a = (1f - hit.Distance / 10f);
                        _velocity += hit.Normal * a * a * 5f * dt;
                    }
                }

                // Removes 80% of the velocity per unit of dt; with dt 0.1 the velocity is scaled
                // by 0.92.
                _velocity += _velocity * -0.8f * dt; // Friction


                _velocity += moveDir * addSpeed; // Acceleration

                // Keeps the drone permanently ungrounded.
                _grounded = false;

                if ((pathTarget - Position).SquareMagnitude < 2 * 2)
                {
                    _currentPathIdx++;
                    // Past the last waypoint the index stays on the final one, and the destination
                    // check above then triggers a new plan.
                    if (_currentPathIdx >= _path.Count)
                        _currentPathIdx = _path.Count - 1;

                    _lastMoveDir = (_path[_currentPathIdx].Position - Position).Normalized;
                }
            }
        }

        protected override void SimulatePhysics(float dt)
        {
            // Replaces the base physics with a plain sweep, and reflecting the velocity makes the
            // drone bounce off surfaces.
            _physics.SimpleSweep(_velocity * dt);

            if (_physics.Collided)
                _velocity = Vector2D.Reflect(_velocity, _physics.SurfaceNormal);
        }

        public override void DrawDebugOverlay()
        {
            base.DrawDebugOverlay();

            DebugDrawer.SetColor(1f, 1f, 0, 1);
            if (_path.Count > 0)
            {
                // Draws the same lifted waypoint position the steering code aims at.
                Vector2D pathTarget = _path[_currentPathIdx].Position;
                if (_path[_currentPathIdx].IsGround)
                    pathTarget += new Vector2D(0, 1);

                DebugDrawer.DrawCircle(pathTarget.X, pathTarget.Y, 0.5f);
            }

            if (_velocity.SquareMagnitude > float.Epsilon)
            {
                Vector2D vdir = _velocity.Normalized;
                DebugDrawer.DrawRay(Position.X, Position.Y, vdir.X, vdir.Y);
            }

            DebugDrawer.SetColor(1f, 0, 1, 1);
            if (_pathTarget != null)
                DebugDrawer.DrawCircle(_pathTarget.Position.X, _pathTarget.Position.Y, 1f);
        }

        public override void Release() => ObjectPool<DroneRobot>.Return(this);

        private void GetTargetCandidates()
        {
            _tempCandidates.Clear();

            for (int i = 0; i < GameInstance.GameArena.NavGraph.Graph.Count; i++)
            {
                GraphNode node = GameInstance.GameArena.NavGraph.Graph[i];

                // Angle check
                Vector2D nextDelta = (node.Position - Position).Normalized;
                // Skips nodes lying noticeably behind the last heading (dot product below -0.1).
                if (Vector2D.Dot(_lastMoveDir, nextDelta) < -0.1f)
                    continue;

                _tempCandidates.Add(node);
            }

            // If every node was filtered out, all nodes become candidates.
            if (_tempCandidates.Count == 0)
                _tempCandidates.AddRange(GameInstance.GameArena.NavGraph.Graph);
        }
    }
}
