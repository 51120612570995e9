using Neon.Core.Utils;

namespace NorviRio.Core
{
	/// <summary>
	/// A kinematic circle that moves through the world's shapes and slides along them,
	/// recording the ground and ceiling it touched.
	/// </summary>
	public sealed class CharacterController2D
	{
		/// <summary>Gap kept between the circle and a surface it stops at.</summary>
		private const float Skin = 0.005f;
		/// <summary>Normals whose Y exceeds this count as ground (below minus this: ceiling).</summary>
		private const float GroundNormalY = 0.1f;
		private const int MaxIterations = 4;
		/// <summary>Characters collide with every layer of the world.</summary>
		private const int Mask = ~0;

		private readonly ICircleSweepTest _world;

		public CharacterController2D(ICircleSweepTest world, float radius)
		{
			_world = world;
			Radius = radius;
		}

		/// <summary>Centre of the circle.</summary>
		public Vector2D Position { get; set; }

		/// <summary>Radius of the circle.</summary>
		public float Radius { get; set; }

		/// <summary>The displacement the last move actually applied.</summary>
		public Vector2D Velocity { get; private set; }

		/// <summary>Whether the last move touched a floor.</summary>
		public bool HitGround { get; private set; }

		/// <summary>Whether the last move touched a ceiling.</summary>
		public bool HitCeiling { get; private set; }

		/// <summary>Whether the last move touched anything.</summary>
		public bool Collided { get; private set; }

		/// <summary>Sine of the floor's angle from horizontal (0 on flat ground).</summary>
		public float Slope { get; private set; }

		/// <summary>Normal of the last surface touched.</summary>
		public Vector2D SurfaceNormal { get; private set; }

		/// <summary>Normal of the last floor touched.</summary>
		public Vector2D GroundNormal { get; private set; }

		/// <summary>
		/// Moves by delta, sliding along whatever is hit.
		/// </summary>
		/// <param name="delta">Requested displacement.</param>
		/// <param name="holdOnSlopes">On walkable ground, keep only the horizontal part of the motion (no sliding down slopes under gravity).</param>
		/// <param name="wasGrounded">The circle stood on ground before this move: stay on it when walking down a slope.</param>
		public void Move(Vector2D delta, bool holdOnSlopes, bool wasGrounded)
		{
			Vector2D before = Position;
			HitGround = false;
			HitCeiling = false;
			Collided = false;
			Slope = 0f;

			Vector2D remaining = delta;
			for (int i = 0; i < MaxIterations; i++)
			{
				if (remaining.SquareMagnitude < 1e-10f)
					break;

				RayHit2D hit;
				Vector2D normal;
				if (!Sweep(remaining, out hit, out normal))
				{
					Position = Position + remaining;
					break;
				}

				float length = remaining.Magnitude;
				float travel = MathUtils.Max(0f, hit.Distance - Skin);
				Position = Position + remaining * (travel / length);
				Touch(normal);

				Vector2D left = remaining * (1f - travel / length);
				if (holdOnSlopes && normal.Y > GroundNormalY)
				{
					// Walk along the floor with the horizontal part only.
					Vector2D tangent = new Vector2D(normal.Y, -normal.X);
					remaining = tangent * (left.X * tangent.X);
				}
				else
				{
					remaining = left - normal * Vector2D.Dot(left, normal);
				}
			}

			if (wasGrounded && !HitGround && delta.Y <= 0f)
				StepDown(Radius * 0.5f);

			Velocity = Position - before;
		}

		/// <summary>
		/// Moves by delta and stops at the first surface hit.
		/// </summary>
		public void SimpleSweep(Vector2D delta)
		{
			Vector2D before = Position;
			HitGround = false;
			HitCeiling = false;
			Collided = false;
			Slope = 0f;

			RayHit2D hit;
			Vector2D normal;
			if (delta.SquareMagnitude < 1e-10f)
			{
			}
			else if (Sweep(delta, out hit, out normal))
			{
				float length = delta.Magnitude;
				Position = Position + delta * (MathUtils.Max(0f, hit.Distance - Skin) / length);
				Touch(normal);
			}
			else
			{
				Position = Position + delta;
			}
			Velocity = Position - before;
		}

		/// <summary>
		/// Drops the circle onto the floor below if one is within maxDistance.
		/// </summary>
		/// <returns>Whether a floor was found.</returns>
		public bool StepDown(float maxDistance)
		{
			RayHit2D hit;
			Vector2D normal;
			if (!Sweep(new Vector2D(0f, -maxDistance), out hit, out normal) || normal.Y <= GroundNormalY)
				return false;
			Position = Position + new Vector2D(0f, -MathUtils.Max(0f, hit.Distance - Skin));
			Touch(normal);
			return true;
		}

		private bool Sweep(Vector2D delta, out RayHit2D hit, out Vector2D normal)
		{
			Vector2D start = Position;
			Vector2D end = Position + delta;
			if (!_world.SweepCircle(ref start, ref end, Radius, Mask, out hit))
			{
				normal = Vector2D.Zero;
				return false;
			}
			normal = hit.Normal;
			if (Vector2D.Dot(delta, normal) > 0f)
				normal = -normal;
			return true;
		}

		private void Touch(Vector2D normal)
		{
			Collided = true;
			SurfaceNormal = normal;
			if (normal.Y > GroundNormalY)
			{
				HitGround = true;
				GroundNormal = normal;
				Slope = MathUtils.Abs(normal.X);
			}
			else if (normal.Y < -GroundNormalY)
			{
				HitCeiling = true;
			}
		}
	}
}
