using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorviRio.Core.Pathfinding;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Core
{
	/// <summary>
	/// Defines an arena configuration for a match.
	/// 
	/// NOT thread safe, this class is effectively read-only after
	/// it was loaded from file.
	/// </summary>
	public sealed class Arena : ICollider, ICircleSweepTest, IRaycastable, IPointTestable
	{
		/// <summary>
		/// The arena's static collision set.
		/// </summary>
		internal ExposableList<ICollider> _staticCollision = new ExposableList<ICollider>();

		/// <summary>
		/// The scene's anchor points.
		/// </summary>
		internal ExposableList<SceneAnchor> _anchors = new ExposableList<SceneAnchor>();

		/// <summary>
		/// Spatial hashes containing different anchor types.
		/// </summary>
		private SpatialHash<JumpAnchor> _jumperHash;

		/// <summary>
		/// The kill height anchor if one exists in the arena.
		/// </summary>
		private KillHeightAnchor _killHeightAnchor;

		/// <summary>
		/// The navigation mesh for this arena.
		/// </summary>
		internal NavGraph _navGraph = new NavGraph();

		/// <summary>
		/// Arena boundary.
		/// </summary>
		internal AABB2D _bounds;

		#region Public Members

		/// <summary>
		/// Gets the arena's static collision shapes.
		/// </summary>
		public ReadOnlyCollection<ICollider> StaticCollision => _staticCollision.ReadOnlyList;

		/// <summary>
		/// Gets the arena's anchor points.
		/// </summary>
		public ReadOnlyCollection<SceneAnchor> Anchors => _anchors.ReadOnlyList;

		/// <summary>
		/// Gets the arena's kill height anchor point. Null if none exists
		/// </summary>
		public KillHeightAnchor KillHeightAnchor => _killHeightAnchor;

		/// <summary>
		/// Gets the arena's navigation graph.
		/// </summary>
		public NavGraph NavGraph => _navGraph;

		/// <summary>
		/// Gets the arena's boundaries.
		/// </summary>
		public AABB2D Bounds => _bounds;

		/// <summary>
		/// Sweeps a circle through the scene.
		/// 
		/// Thread Safe.
		/// </summary>
		/// <param name="sweepStart">Sweep start position.</param>
		/// <param name="sweepEnd">Sweep end position.</param>
		/// <param name="radius">Sweep circle radius.</param>
		/// <param name="mask">Sweep collision mask.</param>
		/// <param name="hit">Hit info.</param>
		/// <returns>True if intersection was detected.</returns>
		public bool SweepCircle(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, int mask, out RayHit2D hit)
		{
			// Queries are ordered against each other only. LoadScene does not take this lock, so
			// loading must finish before any query runs.
			lock (_mutex)
			{
				bool result = CollisionUtils.SweepCircleCollisionSet(ref sweepStart, ref sweepEnd, radius, mask, _staticCollision.InternalList, out hit);
				if (result)
				{
					Vector2D rayDir = sweepEnd - sweepStart;
					// Make the normal face against the sweep. For a sweep along +X, a normal of
					// (1,0) becomes (-1,0). A dot product of exactly 0 is left as is.
					if (Vector2D.Dot(rayDir, hit.Normal) > 0.0f)
						hit.Normal *= -1.0f;
				}
				return result;
			}
		}

		/// <summary>
		/// Raycasts the arena collision set.
		/// 
		/// Thread Safe.
		/// </summary>
		/// <param name="rayStart">Ray start.</param>
		/// <param name="rayEnd">Ray end.</param>
		/// <param name="mask">Ray mask.</param>
		/// <param name="hit">Hit result.</param>
		/// <returns>Whether the result is found.</returns>
		public bool Raycast(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, out RayHit2D hit)
		{
			lock (_mutex)
			{
				bool result = CollisionUtils.RaycastCollisionSet(ref rayStart, ref rayEnd, mask, _staticCollision.InternalList, out hit);
				if (result)
				{
					Vector2D rayDir = rayEnd - rayStart;
					// Same flip as SweepCircle. The normal never points along the ray.
					if (Vector2D.Dot(rayDir, hit.Normal) > 0.0f)
						hit.Normal *= -1.0f;
				}
				return result;
			}
		}

		/// <summary>
		/// Raycasts the arena collision set.
		/// 
		/// Thread safe.
		/// </summary>
		/// <param name="rayStart">Ray start coordinate.</param>
		/// <param name="rayEnd">Ray end coordinate.</param>
		/// <param name="mask">Collision mask.</param>
		public bool Raycast(ref Vector2D rayStart, ref Vector2D rayEnd, int mask)
		{
			lock (_mutex)
			{
				// Hit test only. No hit info is produced, so there is no normal to flip.
				return CollisionUtils.RaycastCollisionSet(ref rayStart, ref rayEnd, mask, _staticCollision.InternalList);
			}
		}

		/// <summary>
		/// Debug drawing.
		/// </summary>
		public void DrawDebugOverlay(Neon.Debug.IDebugDrawer debugDrawer)
		{
			int stCount = _staticCollision._list.Count;

			// Only polygon edges are drawn. Other collider shapes are skipped.
			for (int i = 0; i < stCount; ++i)
			{
				if (_staticCollision[i] is StaticPolygonCollision)
				{
					StaticPolygonCollision poly = _staticCollision[i] as StaticPolygonCollision;
					for (int j = 0; j < poly.Edges.Count; ++j)
					{
						StaticPolygonCollision.EdgeCollider ed = poly.Edges[j];
						
						debugDrawer.DrawLine(ed.P1.X, ed.P1.Y, ed.P2.X, ed.P2.Y);

						Vector2D dir = (ed.P2 - ed.P1).Normalized;
						// The edge direction rotated by -90 degrees. An edge along +X gives
						// (0,-1), drawn from the edge midpoint.
						Vector2D normal = new Vector2D(dir.Y, -dir.X);;

						Vector2D mid = (ed.P2 + ed.P1) * 0.5f;

						debugDrawer.DrawRay(mid.X, mid.Y, normal.X, normal.Y);
					}
				}
			}
		}

		/// <summary>
		/// Queries the anchors of a given type and adds them to the output buffer.
		/// 
		/// Thread safe.
		/// </summary>
		/// <typeparam name="T">Anchor type in the scene.</typeparam>
		/// <param name="output">Output buffer.</param>
		public void FindAnchorsOfType<T>(List<T> output) where T : SceneAnchor
		{
			// Appends to output without clearing it.
			int aCount = _anchors._list.Count;
			for (int i = 0; i < aCount; ++i)
			{
				if (_anchors[i] is T) // Covers subclasses as well, but slower than equals
					output.Add((T)_anchors[i]);
			}
		}

		/// <summary>
		/// Queries the anchors with the given tag and adds them to the output buffer.
		/// 
		/// Thread safe.
		/// </summary>
		public void FindAnchorsWithTag(string tag, List<SceneAnchor> output)
		{
			int aCount = _anchors._list.Count;
			for (int i = 0; i < aCount; ++i)
			{
				// String == is an ordinal, case-sensitive match. A null tag matches only anchors
				// whose Tag is null.
				if (_anchors[i].Tag == tag)
					output.Add(_anchors[i]);
			}
		}

		/// <summary>
		/// Find all jumper anchors within the given bounds. (Don't care about
		/// special jumper anchors)
		/// 
		/// Thread safe.
		/// </summary>
		/// <param name="output">Output buffer.</param>
		/// <param name="queryBounds">Query region.</param>
		public void QueryJumpers(List<JumpAnchor> output, AABB2D queryBounds)
		{
			// _jumperHash is null until LoadScene has run, so this throws before loading.
			_jumperHash.Query(queryBounds, output, true);
		}

		#endregion

		#region Non-Public Members
		private object _mutex = new object();

		internal Arena()
		{ }

		public void LoadScene(byte[] inputData)
		{
			// Deserialize before clearing anything, so a parse failure leaves the previous scene
			// in place.
			SceneInfo sceneInfo = new SceneInfo();

			using (ByteBuffer inBuffer = ByteBuffer.Get(inputData, inputData.Length))
			{
				using (DataReader dr = DataReader.Get(inBuffer))
				{
					sceneInfo.Deserialize(dr);
				}
			}

			_anchors.Clear();
			_staticCollision.Clear();

			_anchors.AddRange(sceneInfo.Anchors);

			for (int i = 0; i < sceneInfo.StaticCollision.Count; ++i)
			{
				_staticCollision.Add(sceneInfo.StaticCollision[i].CreateShape());
			}

			// Must be set before the jumper hash is built, since the hash uses Bounds.
			_bounds = sceneInfo.Bounds;

			// Load navigation
			List<GraphNode> ng = new List<GraphNode>();
			// Create nodes
			for (int i = 0; i < sceneInfo.Navigation.Waypoints.Count; ++i)
			{
				GraphNode gn = new GraphNode();
				gn.IsGrounded = sceneInfo.Navigation.Waypoints[i].IsGrounded;
				// NodeID equals the waypoint index, which the neighbor indices below rely on.
				gn.NodeID = i;
				gn.Position = sceneInfo.Navigation.Waypoints[i].Position;
				gn.Neighbors = new List<GraphNode>();
				ng.Add(gn);
			}
			// Assign neighbors
			for (int i = 0; i < ng.Count; ++i)
			{
				// All nodes are created first because a neighbor index can point ahead. An
				// out-of-range index throws after anchors and collision were already replaced.
				SceneNavigationWaypoint wp = sceneInfo.Navigation.Waypoints[i];

				for (int j = 0; j < wp.Neighbors.Count; ++j)
					ng[i].Neighbors.Add(ng[wp.Neighbors[j]]);
			}

			_navGraph.Graph = ng;

			// Build special anchor sets
			_jumperHash = new SpatialHash<JumpAnchor>(Bounds, 16, 16);

			// Runs after _anchors is refilled, so only this scene's jumpers are inserted.
			List<JumpAnchor> jumpers = new List<JumpAnchor>();
			FindAnchorsOfType<JumpAnchor>(jumpers);
			for (int i = 0; i < jumpers.Count; ++i)
				_jumperHash.InsertItem(jumpers[i]);

			List<KillHeightAnchor> khas = new List<KillHeightAnchor>();
			FindAnchorsOfType<KillHeightAnchor>(khas);

			// Only the first kill height anchor is used. The others are ignored, and the value is
			// null when there is none.
			_killHeightAnchor = khas.Count > 0 ? khas[0] : null;
		}
		#endregion
	}
}
