/*
 * Writes a scene's bounds, anchors, navigation waypoints and static collision shapes to a binary
 * stream and reads them back in the same order. Anchors and shapes are polymorphic: each is
 * prefixed with its runtime type's full name. On reading, a shared cache built once by scanning
 * loaded assemblies for SceneAnchor and ShapeInfo subtypes maps that name back to a type. That
 * type is instantiated before the instance reads its own payload.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Neon.Core.IO;

namespace NorviRio.Core
{
	// Encodes a scene.
	public sealed class SceneInfo
	{
		/// <summary>
		/// Static, so the assembly scan runs once, when SceneInfo is first used; subtypes in
		/// assemblies loaded after that are not in the cache.
		/// </summary>
		private static SceneInfoReflectionHelper _reflectionHelper = new SceneInfoReflectionHelper();

		public List<SceneAnchor> Anchors;
		public List<ShapeInfo> StaticCollision;
		public SceneNavigationInfo Navigation;
		public AABB2D Bounds;

		public SceneInfo()
		{
			Anchors = new List<SceneAnchor>();
			StaticCollision = new List<ShapeInfo>();
			Navigation = new SceneNavigationInfo();
		}

		/// <summary>
		/// Layout is four floats of bounds, then, for anchors, waypoints and shapes in turn, a
		/// count followed by the entries, and Deserialize must read them in exactly this order. For
		/// example, two anchors give the int 2, then for each anchor a type-name string and that
		/// anchor's own bytes.
		/// </summary>
		public void Serialize(DataWriter writer)
		{
			// Encode scene bounds
			writer.WriteSingle(Bounds.Min.X);
			writer.WriteSingle(Bounds.Min.Y);
			writer.WriteSingle(Bounds.Max.X);
			writer.WriteSingle(Bounds.Max.Y);
			// Encode anchors.
			writer.WriteInt32(Anchors.Count);
			foreach (SceneAnchor anchor in Anchors)
			{
				writer.WriteString(anchor.GetType().FullName);
				anchor.Serialize(writer);
			}
			// Encode navigation information.
			writer.WriteInt32(Navigation.Waypoints.Count);
			foreach (SceneNavigationWaypoint waypoint in Navigation.Waypoints)
			{
				writer.WriteInt32(waypoint.WaypointID);
				writer.WriteBool(waypoint.IsGrounded);
				writer.WriteSingle(waypoint.Position.X);
				writer.WriteSingle(waypoint.Position.Y);
				// Each waypoint's neighbor list is length-prefixed, so waypoints can have
				// differing neighbor counts.
				writer.WriteInt32(waypoint.Neighbors.Count);
				foreach (var n in waypoint.Neighbors)
				{
					writer.WriteInt32(n);
				}
			}

			// Encode static collision.
			writer.WriteInt32(StaticCollision.Count);
			foreach (var shapeInfo in StaticCollision)
			{
				writer.WriteString(shapeInfo.GetType().FullName);
				shapeInfo.Serialize(writer);
			}
		}

		public void Deserialize(DataReader reader)
		{
			Vector2D min, max;
			min.X = reader.ReadSingle();
			min.Y = reader.ReadSingle();
			max.X = reader.ReadSingle();
			max.Y = reader.ReadSingle();
			Bounds.FromMinMax(min, max);

			// Decode anchors.
			int na = reader.ReadInt32();
			// Lists are replaced rather than cleared, so earlier contents are dropped and the read
			// count only sets capacity.
			Anchors = new List<SceneAnchor>(na);
			for (int i = 0; i < na; i++)
			{
				var typeName = reader.ReadString();
				// An unknown name throws KeyNotFoundException, and Activator.CreateInstance needs
				// the type to have a public parameterless constructor.
				var type = _reflectionHelper.GetType(typeName);
				var anchor = (SceneAnchor)Activator.CreateInstance(type);
				anchor.Deserialize(reader);
				Anchors.Add(anchor);
			}

			Navigation = new SceneNavigationInfo();
			// Decode navigation information.
			int nw = reader.ReadInt32();
			Navigation.Waypoints.Capacity = nw;
			for (int i = 0; i < nw; i++)
			{
				int id = reader.ReadInt32();
				bool isGrounded = reader.ReadBool();
				float x = reader.ReadSingle();
				float y = reader.ReadSingle();

				var waypoint = new SceneNavigationWaypoint()
				{
					WaypointID = id,
					IsGrounded = isGrounded,
					Position = new Vector2D(x, y),
					Neighbors = new List<int>()
				};

				int m = reader.ReadInt32();
				for (int j = 0; j < m; j++)
				{
					int nb = reader.ReadInt32();
					waypoint.Neighbors.Add(nb);
				}

				Navigation.Waypoints.Add(waypoint);
			}

			// Decode static collision.
			int ns = reader.ReadInt32();
			StaticCollision = new List<ShapeInfo>(ns);
			for (int i = 0; i < ns; i++)
			{
				var typeName = reader.ReadString();
				var type = _reflectionHelper.GetType(typeName);
				var shape = (ShapeInfo)Activator.CreateInstance(type);
				shape.Deserialize(reader);
				StaticCollision.Add(shape);
			}
		}

		internal static void ReflectionHelper()
		{
		}

		class SceneInfoReflectionHelper
		{
			Dictionary<string, Type> _cachedTypes = new Dictionary<string, Type>();

			public SceneInfoReflectionHelper()
			{
				var asms = AppDomain.CurrentDomain.GetAssemblies();
				var anchorType = typeof(SceneAnchor);
				var shapeInfoType = typeof(ShapeInfo);

				foreach (var asm in asms)
				{
					Type[] assemblyTypes;
					try
					{
						assemblyTypes = asm.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						// e.Types holds null for types that failed to load, hence the null check
						// below.
						assemblyTypes = e.Types;
					}
					foreach (var type in assemblyTypes)
					{
						if (type != null && (anchorType.IsAssignableFrom(type) || shapeInfoType.IsAssignableFrom(type)))
						{
							_cachedTypes.Add(type.FullName, type);
						}
					}
				}
			}

			public Type GetType(string name)
			{
				return _cachedTypes[name];
			}
		}
	}
}
