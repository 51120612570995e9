using System.Collections.Generic;
using Neon.Core.Utils;

namespace NorviRio.Core
{
	/// <summary>
	/// A navigation point of a scene and the indices of the points reachable from it.
	/// </summary>
	public sealed class SceneNavigationWaypoint
	{
		public int WaypointID;
		public bool IsGrounded;
		public Vector2D Position;
		public List<int> Neighbors = new List<int>();
	}
}
