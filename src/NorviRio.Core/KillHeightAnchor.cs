using System;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Defines a height on the map.
	/// 
	/// Just a marker with no parameters.
	/// </summary>
	[Serializable]
	public class KillHeightAnchor : SceneAnchor
	{
		/// <summary>
		/// Adds no data, so the base Serialize and Deserialize cover it fully.
		/// </summary>
		public KillHeightAnchor()
		{ }
	}
}
