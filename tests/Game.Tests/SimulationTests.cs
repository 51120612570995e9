using System;
using Neon.Core.IO;
using Neon.Core.Utils;
using NorviRio.Core;
using Xunit;

namespace Game.Tests
{
    public class SimulationTests
    {
        // A small arena: a floor whose top is y = 0 from x = -10 to 10, and a wall from x = 3 to 4 standing on it.
        private static SceneInfo SmallScene()
        {
            var geometry = new StaticPolygonShapeInfo();
            geometry.Polygons.Add(Box(-10f, -1f, 10f, 0f));
            geometry.Polygons.Add(Box(3f, 0f, 4f, 5f));

            var scene = new SceneInfo();
            var bounds = new AABB2D();
            bounds.FromMinMax(new Vector2D(-10f, -1f), new Vector2D(10f, 10f));
            scene.Bounds = bounds;
            scene.StaticCollision.Add(geometry);
            return scene;
        }

        private static PolygonShapeInfo Box(float minX, float minY, float maxX, float maxY)
        {
            return new PolygonShapeInfo
            {
                Contour = new[]
                {
                    new Vector2D(minX, minY), new Vector2D(maxX, minY),
                    new Vector2D(maxX, maxY), new Vector2D(minX, maxY),
                },
            };
        }

        // The scene goes through its file format, as an arena's .dat does.
        private static SceneInfo RoundTrip(SceneInfo scene)
        {
            ByteBuffer buffer = ByteBuffer.Get();
            using (DataWriter writer = DataWriter.Get(buffer))
                scene.Serialize(writer);

            var loaded = new SceneInfo();
            using (DataReader reader = DataReader.Get(buffer))
                loaded.Deserialize(reader);
            return loaded;
        }

        [Fact]
        public void CharacterControllerStopsAtAWallAndLandsOnAFloor()
        {
            SceneInfo scene = RoundTrip(SmallScene());
            ICollider world = scene.StaticCollision[0].CreateShape();
            const float radius = 0.5f;
            var character = new CharacterController2D(world, radius) { Position = new Vector2D(0f, 3f) };

            // Falling: it lands on the floor and stays there.
            for (int i = 0; i < 20; i++)
                character.Move(new Vector2D(0f, -0.5f), true, character.HitGround);
            Assert.True(character.HitGround);
            Assert.False(character.HitCeiling);
            Assert.Equal(0f, character.Slope, 3);
            Assert.InRange(character.Position.Y, radius - 0.02f, radius + 0.02f);

            // Running right along the floor with gravity: it slides along the floor and stops at the wall.
            for (int i = 0; i < 20; i++)
                character.Move(new Vector2D(0.5f, -0.1f), true, true);
            Assert.True(character.Collided);
            Assert.InRange(character.Position.X, 3f - radius - 0.02f, 3f - radius);
            Assert.InRange(character.Position.Y, radius - 0.02f, radius + 0.02f);
            Assert.True(character.HitGround);

            // Pushing into the wall moves it no further.
            Vector2D before = character.Position;
            character.Move(new Vector2D(1f, 0f), true, true);
            Assert.Equal(before.X, character.Position.X, 3);
            Assert.Equal(0f, character.Velocity.X, 3);

            // A ray cast down from above the wall stops on its top.
            Vector2D from = new Vector2D(3.5f, 8f), to = new Vector2D(3.5f, -0.5f);
            RayHit2D hit;
            Assert.True(world.Raycast(ref from, ref to, ~0, out hit));
            Assert.Equal(3f, hit.Distance, 3);
            Assert.Equal(1f, hit.Normal.Y, 3);
        }
    }
}
