/*
 * Holds a scene's navigation waypoints in one list, empty when created.
 */
using System.Collections.Generic;

namespace NorviRio.Core
{
	public sealed class SceneNavigationInfo
	{
		public List<SceneNavigationWaypoint> Waypoints = new List<SceneNavigationWaypoint>();
	}
}
