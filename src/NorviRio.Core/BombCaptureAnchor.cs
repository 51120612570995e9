/*
 * Scene anchor for a bomb capture point that can go into a spatial hash; its bounds are rebuilt
 * from Position on each read.
 */
using System.Collections.Generic;

namespace NorviRio.Core
{
	public sealed class BombCaptureAnchor : SceneAnchor, ISpatialHashItem
	{
		private List<int> _hashList = new List<int>();

		public BombCaptureAnchor()
		{ }

		public AABB2D Bounds => new AABB2D { Center = Position, Extents = new Vector2D(0.5f, 0.5f) };

		public List<int> HashList => _hashList;

		public bool Processed { get; set; }
	}
}
