/*
 * Tests the game's 2D physics and a server room end to end, without any network. A hand-built
 * scene (a floor plus a wall) is turned into bytes and read back. It is then used in one of two
 * ways: handed straight to a character controller and a raycast, or written as the arena file of
 * maps 1 and 2 before a game server room is built from a JSON entity manifest. Clients join and
 * pick loadouts through the same byte messages the room dispatches, and RunUntil advances the room
 * one tick at a time until a condition holds. The room tests call CreateRoom, then Join, then tick
 * into the round's states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Utils;
using Newtonsoft.Json;
using NorviRio.Core;
using NorviRio.Server;
using SBM.Logging;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // With the loopback's tests: they write the maps' arena files where LoopbackTests points the resources
    [Collection("SBM scenes")]
    public class SimulationTests
    {
        // A small arena: a floor whose top is y = 0 from x = -10 to 10, and a wall from x = 3 to 4 standing on it.
        internal static SceneInfo SmallScene()
        {
            // Floor and wall go into one static shape, so the single collider made from
            // StaticCollision[0] holds both.
            var geometry = new StaticPolygonShapeInfo();
            geometry.Polygons.Add(Box(-10f, -1f, 10f, 0f));
            geometry.Polygons.Add(Box(3f, 0f, 4f, 5f));

            var scene = new SceneInfo();
            // The bounds span x -10 to 10 and y -1 to 10, enclosing the floor, the wall (whose top
            // is at y = 5) and the spawn anchors the room tests add at y = 1.
            var bounds = new AABB2D();
            bounds.FromMinMax(new Vector2D(-10f, -1f), new Vector2D(10f, 10f));
            scene.Bounds = bounds;
            scene.StaticCollision.Add(geometry);
            return scene;
        }

        internal static PolygonShapeInfo Box(float minX, float minY, float maxX, float maxY)
        {
            // The corners run bottom-left, bottom-right, top-right, top-left, which is
            // counter-clockwise with y pointing up.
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
            // Reading into a fresh SceneInfo means the controller test uses only what survived
            // serialisation.
            byte[] bytes = SceneBytes(scene);
            var loaded = new SceneInfo();
            using (DataReader reader = DataReader.Get(bytes, bytes.Length))
                loaded.Deserialize(reader);
            return loaded;
        }

        [Fact]
        public void CharacterControllerStopsAtAWallAndLandsOnAFloor()
        {
            SceneInfo scene = RoundTrip(SmallScene());
            // Built from the deserialised copy, this collider holds both the floor and the wall
            // boxes.
            ICollider world = scene.StaticCollision[0].CreateShape();
            const float radius = 0.5f;
            // Starting at y = 3, the bottom of the circle (radius 0.5) is 2.5 above the floor top.
            var character = new CharacterController2D(world, radius) { Position = new Vector2D(0f, 3f) };

            // Falling: it lands on the floor and stays there.
            for (int i = 0; i < 20; i++)
                character.Move(new Vector2D(0f, -0.5f), true, character.HitGround);
            // Twenty steps of -0.5 add up to 10 units, far beyond the 2.5 drop, so by now the
            // character must be resting on the floor.
            Assert.True(character.HitGround);
            Assert.False(character.HitCeiling);
            Assert.Equal(0f, character.Slope, 3);
            // Resting on the floor top at y = 0 puts the centre one radius up, so 0.5 give or take
            // 0.02.
            Assert.InRange(character.Position.Y, radius - 0.02f, radius + 0.02f);

            // Running right along the floor with gravity: it slides along the floor and stops at the wall.
            for (int i = 0; i < 20; i++)
                character.Move(new Vector2D(0.5f, -0.1f), true, true);
            // Twenty steps of 0.5 cover 10 units from x = 0, well past the wall face at x = 3, so
            // the controller must have been stopped there.
            Assert.True(character.Collided);
            // The circle's right edge meets x = 3 when its centre is at 3 - 0.5 = 2.5; the range
            // allows up to 0.02 of gap but no overlap with the wall.
            Assert.InRange(character.Position.X, 3f - radius - 0.02f, 3f - radius);
            Assert.InRange(character.Position.Y, radius - 0.02f, radius + 0.02f);
            Assert.True(character.HitGround);

            // Pushing into the wall moves it no further.
            Vector2D before = character.Position;
            character.Move(new Vector2D(1f, 0f), true, true);
            Assert.Equal(before.X, character.Position.X, 3);
            // Besides not moving, the blocked step leaves no sideways velocity.
            Assert.Equal(0f, character.Velocity.X, 3);

            // A ray cast down from above the wall stops on its top.
            Vector2D from = new Vector2D(3.5f, 8f), to = new Vector2D(3.5f, -0.5f);
            RayHit2D hit;
            // ~0 sets every bit of the mask, so the ray is tested against all layers.
            Assert.True(world.Raycast(ref from, ref to, ~0, out hit));
            // The wall top at y = 5 lies 8 - 5 = 3 below the ray's start, and its face points
            // straight up, giving a normal Y of 1.
            Assert.Equal(3f, hit.Distance, 3);
            Assert.Equal(1f, hit.Normal.Y, 3);
        }

        // The entity manifest the server loads its templates from: name, type and the serialised template.
        internal static string Manifest(params (string Name, object Template)[] templates)
        {
            // TypeNameHandling.All writes each object's type into the JSON, and
            // ReferenceLoopHandling.Ignore skips self-references instead of throwing.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                // Members that read the (absent) game instance are left out, as in an exported template
                Error = (sender, e) => e.ErrorContext.Handled = true,
            };
            // Each template becomes one entry, in the order given; repeated names are not merged.
            var entries = new List<object>();
            foreach (var t in templates)
            {
                // The name is used both as Name and as EntityGUID, and TypeName is the
                // assembly-qualified name of the template's runtime type.
                entries.Add(new
                {
                    Name = t.Name,
                    EntityGUID = t.Name,
                    TypeName = t.Template.GetType().AssemblyQualifiedName,
                    SerializedInfo = JsonConvert.SerializeObject(t.Template, settings),
                });
            }
            // The outer list is serialised with default settings, so each SerializedInfo ends up
            // as a JSON string nested inside the entry, not as an object.
            return JsonConvert.SerializeObject(entries);
        }

        private static byte[] SceneBytes(SceneInfo scene)
        {
            ByteBuffer buffer = ByteBuffer.Get();
            // The using block closes the writer before the buffer's Length is read.
            using (DataWriter writer = DataWriter.Get(buffer))
                scene.Serialize(writer);
            // Only the first Length bytes of InternalBuffer are copied, so the array holds exactly
            // what the writer produced.
            var bytes = new byte[buffer.Length];
            Array.Copy(buffer.InternalBuffer, bytes, bytes.Length);
            return bytes;
        }

        // The map's arena file, shipped with the application.
        internal static void WriteArena(Map map, SceneInfo scene)
        {
            // The file sits at streamingAssetsPath/Arena/<map.Asset>.dat.
            string arenaFile = Path.Combine(Application.streamingAssetsPath, "Arena", map.Asset + ".dat");
            // CreateDirectory does nothing when the folder already exists, and WriteAllBytes
            // overwrites any earlier file, so repeated writes are fine.
            Directory.CreateDirectory(Path.GetDirectoryName(arenaFile));
            File.WriteAllBytes(arenaFile, SceneBytes(scene));
        }

        // A room of the game server as ZalbenexServer.CreateRoom sets it up: quick play (FFA) on map 1,
        // whose arena file (shipped with the application) is the small scene.
        private static ZalbenexRoom CreateRoom(IDataService data, SceneInfo scene)
        {
            Map map = data.GetMap(1);
            WriteArena(map, scene);
            WriteArena(data.GetMap(2), scene); // the next round's map, which other tests' arenas may hold

            var server = new GameServer(8, "127.0.0.1", 0, 1UL, new byte[32]);
            // The manifest names the game mode, controller, character and projectile templates;
            // the projectile test later looks up "ProjectileTemplate" by this name.
            server.EntityTable.LoadTypes(Manifest(
                ("GameModeFFA", new GameModeFFA()),
                ("PlayerController", new BasePlayerController()),
                ("PlayerCharacter", new CharacterEntity()),
                ("ProjectileTemplate", new ProjectileEntity())));

            ZalbenexRoom room = server.AddRoom<ZalbenexRoom>(30, new SBMLog("room"));
            room.StorageService = new StorageService();
            room.RoomID = 1;
            // The data service is handed over first, then the playlist, map and game mode are
            // loaded from it, and InitGame and Start come last. LoadMap gets map 1's ID, whose
            // arena file was written above.
            NorviRioCore game = room.GameInstance;
            game.InitDataService(data);
            game.LoadPlaylist(data.GetPlaylist(1));
            game.LoadMap(map.ID);
            game.InitGameMode(data.GetGameMode(1));
            room.InitGame();
            room.Start();
            return room;
        }

        // A client connects to the room and asks to join the match.
        internal static BasePlayerController Join(ZalbenexRoom room, ulong clientID)
        {
            var client = new ServerClient(clientID, new byte[256]);
            // The client is added to the room before its join message is dispatched.
            room.AddClient(client);
            return Join(room, client);
        }

        // A client of the room asks to join the match.
        internal static BasePlayerController Join(ZalbenexRoom room, IServerClient client)
        {
            // The join request's only payload is a 4-bit team value, GameTeam.None.
            ByteBuffer buffer = ByteBuffer.Get();
            using (DataWriter writer = DataWriter.Get(buffer))
                writer.WriteBits((byte)GameTeam.None, 4);
            // The reader reads back the same buffer the writer filled and closed just above.
            using (DataReader reader = DataReader.Get(buffer))
                room.DispatchMessage(client, MsgType.MsgJoinRequest, reader);
            // This is the player the join created; the tests assert it is not null.
            return room.GetPlayer(client);
        }

        internal static void RunUntil(ZalbenexRoom room, Func<bool> done, int maxTicks)
        {
            // done is checked before every tick, so the loop stops at the first tick after which
            // it holds, or after maxTicks ticks. It never fails by itself, so callers assert
            // afterwards. Each tick advances the game by 1/Tickrate seconds; for example, 30 * 60
            // ticks is 60 seconds at a tick rate of 30.
            for (int i = 0; i < maxTicks && !done(); i++)
                room.Update(1f / room.Tickrate);
        }

        [Fact]
        public void FreeForAllRoundEndsWithAWinnerWhenTheScoreLimitIsReached()
        {
            IDataService data = new DataService();
            SceneInfo scene = SmallScene();
            // Both anchors are at y = 1, above the floor; x = 5 lies to the right of the wall,
            // which spans x = 3 to 4.
            scene.Anchors.Add(new PlayerSpawnAnchor { Position = new Vector2D(-5f, 1f) });
            scene.Anchors.Add(new PlayerSpawnAnchor { Position = new Vector2D(5f, 1f) });
            ZalbenexRoom room = CreateRoom(data, scene);
            NorviRioCore game = room.GameInstance;
            // With no players yet, the mode sits Idle.
            Assert.Equal(GameState.Idle, game.GameMode.State);

            BasePlayerController alice = Join(room, 1);
            BasePlayerController bob = Join(room, 2);
            Assert.NotNull(alice);
            Assert.NotNull(bob);
            Assert.NotEqual(alice.PlayerID, bob.PlayerID);
            Assert.Equal(2, game.HumanPlayerCount);

            // Two players are enough for quick play: skirmish, the countdown, then the round.
            RunUntil(room, () => game.GameMode.State == GameState.Progress, 30 * 60);
            // Checked again because RunUntil returns quietly when its tick limit runs out.
            Assert.Equal(GameState.Progress, game.GameMode.State);

            Weapon blaster = data.GetWeapon(1);
            int goal = game.GameMode.ModeInfo.GoalLimit;
            // Deaths are reported directly through NotifyPlayerDeath, with alice as the instigator
            // every time, so no shooting is needed.
            for (int kill = 0; kill < goal; kill++)
            {
                game.NotifyPlayerDeath(new PlayerDeathInfo { Victim = bob, Instigator = alice, WeaponInfo = blaster });
                // The room ticks after every kill except the last, which checks that the round
                // keeps going below the limit.
                if (kill < goal - 1)
                {
                    room.Update(1f / room.Tickrate);
                    Assert.Equal(GameState.Progress, game.GameMode.State);
                }
            }
            Assert.Equal(goal, alice.KillScore);

            // Only this tick, after the goal-th kill, moves the mode to GameOver.
            room.Update(1f / room.Tickrate);
            Assert.Equal(GameState.GameOver, game.GameMode.State);
            bool tie;
            Assert.Same(alice, game.GameMode.GetWinningPlayer(out tie));
            Assert.False(tie);
        }

        // A client picks a loadout (index 0 of its player's loadouts).
        internal static void SelectLoadout(ZalbenexRoom room, BasePlayerController player)
        {
            ByteBuffer buffer = ByteBuffer.Get();
            using (DataWriter writer = DataWriter.Get(buffer))
            {
                // The loadout message carries the player's ID as 16 bits, then a byte for the
                // loadout index, 0 here.
                writer.WriteUInt16(player.PlayerID);
                writer.WriteByte(0);
            }
            using (DataReader reader = DataReader.Get(buffer))
                room.DispatchMessage(player.OwnerClient, MsgType.MsgLoadout, reader);
        }

        [Fact]
        public void ProjectileHittingACharacterDamagesItAndTheKillScoresForTheKiller()
        {
            IDataService data = new DataService();
            SceneInfo scene = SmallScene();
            // Both anchors lie left of the wall (x = 3 to 4), so the 3-unit offset used below
            // stays on open floor.
            scene.Anchors.Add(new PlayerSpawnAnchor { Position = new Vector2D(-8f, 1f) });
            scene.Anchors.Add(new PlayerSpawnAnchor { Position = new Vector2D(-2f, 1f) });
            ZalbenexRoom room = CreateRoom(data, scene);
            NorviRioCore game = room.GameInstance;

            Weapon blaster = data.GetWeapon(1);
            BasePlayerController alice = Join(room, 1);
            BasePlayerController bob = Join(room, 2);
            // Loadouts are added before the round, and each player selects index 0 once the mode
            // reaches Starting.
            alice.Loadouts.Add(new LoadoutInfo(blaster, data.GetWeapon(21)));
            bob.Loadouts.Add(new LoadoutInfo(blaster, data.GetWeapon(21)));

            RunUntil(room, () => game.GameMode.State == GameState.Starting, 30 * 60);
            SelectLoadout(room, alice);
            SelectLoadout(room, bob);
            RunUntil(room, () => game.GameMode.State == GameState.Progress, 30 * 60);
            // If the controlled entity is not a CharacterEntity, the as-cast gives null and the
            // NotNull below fails.
            var target = bob.ControlledEntity as CharacterEntity;
            Assert.NotNull(target);
            Assert.True(target.IsAlive);
            // Spawn protection (ghost, then invincible) wears off.
            Assert.False(target.CanTakeDamage);
            // Up to 150 ticks are allowed for spawn protection to wear off.
            RunUntil(room, () => target.CanTakeDamage, 30 * 5);
            Assert.True(target.CanTakeDamage);

            int scoreBefore = alice.Score;
            var awards = new List<(BasePlayerController, ScoreType, ScoreActionType, int)>();
            // Every award is recorded, including its type, action and value; the affected player
            // is ignored.
            game.OnScoreAwarded += (player, affected, type, action, value) => awards.Add((player, type, action, value));
            int shots = 0;
            // The 50-shot cap bounds the loop; a shot that does no damage already fails the test
            // below.
            while (target.IsAlive && shots < 50)
            {
                // Each projectile is a fresh instance of the manifest's ProjectileTemplate, placed
                // 3 units left of the target at the same height and fired with alice as its owner.
                ProjectileEntity projectile = game.Instantiate(game.Engine.EntityTable.FindByName<ProjectileEntity>("ProjectileTemplate"));
                projectile.Position = target.Position + new Vector2D(-3f, 0f);
                projectile.SetWeaponInfo(blaster);
                projectile.Fire(alice, 0f, blaster.Force, false, true);
                game.Spawn(projectile);
                shots++;

                float before = target.HealthPercent;
                // Each shot gets up to 30 ticks to land.
                RunUntil(room, () => target.HealthPercent < before || !target.IsAlive, 30);
                Assert.True(target.HealthPercent < before || !target.IsAlive, "shot " + shots + " did no damage");
                // The first shot starts from full health, so it leaves 1 - Damage/HealthMax; for
                // example, 20 damage out of 100 leaves 0.8.
                if (shots == 1)
                    Assert.Equal(1f - blaster.Damage / game.Config.HealthMax, target.HealthPercent, 3);
            }

            Assert.False(target.IsAlive);
            Assert.Equal(1, alice.KillScore);
            Assert.Equal(1, bob.Deaths);
            // The kill award (the config's base XP) and, as the round's first kill, the First Blood medal.
            Assert.Contains((alice, ScoreType.Action, ScoreActionType.Kill, blaster.ID), awards);
            // For the kill action the award's value is the weapon ID, while a medal award carries
            // the medal type as its value.
            Assert.Contains((alice, ScoreType.Medal, ScoreActionType.None, (int)AwardMedalType.FirstBlood), awards);
            // The int cast truncates; for example, a multiplier of 1.5 with a base of 100 gives
            // 150.
            int firstBlood = (int)(data.GetMedal((int)AwardMedalType.FirstBlood).XPMultiplier * game.Config.XPBase);
            // Score must rise by exactly the base XP plus the medal, so no other award during the
            // fight may add score.
            Assert.Equal(scoreBefore + (int)game.Config.XPBase + firstBlood, alice.Score);
        }
    }
}
