using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Utils;
using NetcodeIO.NET;
using NetcodeIO.NET.Utils.IO;
using Newtonsoft.Json.Linq;
using NorviRio.Core;
using NorviRio.Core.Pathfinding;
using NorviRio.Server;
using SBM.Dispatching;
using SBM.Logging;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Xunit;

namespace Game.Tests
{
    // With the loopback's tests: they write the maps' arena files where LoopbackTests points the resources
    [Collection("SBM scenes")]
    public class ServerJobTests
    {
        // A connect token as a client gets one: user id, user token, join as player, any room (-1), or the room given (-2, a new
        // custom game: then its mode, map, size, privacy and spectators), for the server at the port.
        internal static byte[] ConnectToken(ulong protocolID, byte[] key, int userID, string userToken, int port = 0, int roomID = -1, params byte[] custom)
        {
            byte[] token = Encoding.UTF8.GetBytes(userToken);
            byte[] userData = new byte[256];
            using (ByteArrayReaderWriter w = ByteArrayReaderWriter.Get(userData))
            {
                w.Write(userID);
                w.Write(token.Length);
                w.Write(token);
                w.Write((ushort)0);
                w.Write(roomID);
                w.Write(custom);
            }
            var endpoints = new[] { new IPEndPoint(IPAddress.Loopback, port) };
            return new TokenFactory(protocolID, key).GenerateConnectToken(endpoints, -1, 10, (ulong)userID, (ulong)userID, userData);
        }

        // Every template the rooms of these tests use, as the server's entity manifest names them.
        private static readonly string Manifest = SimulationTests.Manifest(
            ("GameModeFFA", new GameModeFFA()), ("GameModeTDM", new GameModeTDM()), ("GameModeCaptureTheNuke", new GameModeCaptureTheNuke()),
            ("PlayerController", new BasePlayerController()), ("BotPlayerController", new BotPlayerController()),
            ("PlayerCharacter", new CharacterEntity()), ("ProjectileTemplate", new ProjectileEntity()),
            ("NeutralBombPickup", new BombPickup()), ("BombCapturePoint", new BombCapturePointEntity()),
            ("DoubleDamagePickup", new DoubleDamagePickup { Duration = 2f }));

        // A room of the game server as ZalbenexServer.CreateRoom sets it up, on map 1; maps 1 and 2 are the scene.
        private static ZalbenexRoom CreateRoom(IDataService data, Playlist playlist, GameMode mode, SceneInfo scene, string manifest = null)
        {
            SimulationTests.WriteArena(data.GetMap(1), scene);
            SimulationTests.WriteArena(data.GetMap(2), scene);
            var server = new GameServer(8, "127.0.0.1", 0, 1UL, new byte[32]);
            server.EntityTable.LoadTypes(manifest ?? Manifest);
            ZalbenexRoom room = server.AddRoom<ZalbenexRoom>(30, new SBMLog("room"));
            room.StorageService = new StorageService();
            room.RoomID = 1;
            room.GameInstance.InitDataService(data);
            room.GameInstance.LoadPlaylist(playlist);
            room.GameInstance.LoadMap(1);
            room.GameInstance.InitGameMode(mode);
            room.InitGame();
            room.Start();
            return room;
        }

        // A closed room: a floor from x = -10 to 10 (top at y = 0), walls, a ceiling at y = 12, and player spawns at both ends.
        private static SceneInfo Floor(params SceneAnchor[] anchors)
        {
            SceneInfo scene = SimulationTests.SmallScene();
            var polygons = ((StaticPolygonShapeInfo)scene.StaticCollision[0]).Polygons;
            polygons[1] = SimulationTests.Box(-11f, -1f, -10f, 13f);
            polygons.Add(SimulationTests.Box(10f, -1f, 11f, 13f));
            polygons.Add(SimulationTests.Box(-11f, 12f, 11f, 13f));
            scene.Bounds.FromMinMax(new Vector2D(-11f, -1f), new Vector2D(11f, 13f));
            scene.Anchors.Add(new PlayerSpawnAnchor { Position = new Vector2D(-8f, 1f) });
            scene.Anchors.Add(new PlayerSpawnAnchor { Position = new Vector2D(8f, 1f) });
            scene.Anchors.AddRange(anchors);
            return scene;
        }

        private static void Step(ZalbenexRoom room) => room.Update(1f / room.Tickrate);

        // The players pick a loadout (blaster and grenade launcher) during the countdown, and the round starts with their pawns.
        private static void StartRound(ZalbenexRoom room, IDataService data, params BasePlayerController[] players)
        {
            NorviRioCore game = room.GameInstance;
            foreach (BasePlayerController player in players)
                player.Loadouts.Add(new LoadoutInfo(data.GetWeapon(1), data.GetWeapon(21)));
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Starting, 30 * 60);
            foreach (BasePlayerController player in players)
                SimulationTests.SelectLoadout(room, player);
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Progress, 30 * 60);
        }

        // A client's vote for a candidate of the map vote.
        private static void Vote(ZalbenexRoom room, BasePlayerController player, byte slot)
        {
            ByteBuffer buffer = ByteBuffer.Get();
            using (DataWriter writer = DataWriter.Get(buffer))
            {
                writer.WriteInt32(player.PlayerID);
                writer.WriteByte(slot);
            }
            using (DataReader reader = DataReader.Get(buffer))
                room.DispatchMessage(player.OwnerClient, MsgType.MsgMapVote, reader);
        }

        // A client's chat line for its player, as ZalbenexClientService.SendChatMessage writes it.
        private static void Chat(ZalbenexRoom room, BasePlayerController player, string text)
        {
            ByteBuffer buffer = ByteBuffer.Get();
            using (DataWriter writer = DataWriter.Get(buffer))
            {
                writer.WriteBool(true);
                writer.WriteUInt16(player.PlayerID);
                writer.WriteString(text);
            }
            using (DataReader reader = DataReader.Get(buffer))
                room.DispatchMessage(player.OwnerClient, MsgType.MsgPlayerChat, reader);
        }

        [Fact]
        public void AtGameOverTheMostVotedCandidateDecidesTheNextModeAndMap()
        {
            IDataService data = new DataService();
            Playlist playlist = data.GetPlaylist(1);
            playlist.GameModeList = "1,2"; // quick play's FFA and TDM, not the nuke
            ZalbenexRoom room = CreateRoom(data, playlist, data.GetGameMode(1), Floor());
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);
            BasePlayerController bob = SimulationTests.Join(room, 2);
            BasePlayerController carol = SimulationTests.Join(room, 3);
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Progress, 30 * 60);
            ((GameModeFFA)game.GameMode).EndGame();

            // Candidate 0 is a map of the mode just played (FFA), candidate 1 one of the playlist's other mode (TDM).
            Vote(room, alice, 1);
            Vote(room, bob, 1);
            Vote(room, carol, 0);
            Vote(room, bob, 0); // a second vote doesn't count
            Assert.IsType<GameModeFFA>(game.GameMode);
            SimulationTests.RunUntil(room, () => game.GameMode.ModeInfo.ID != 1, 30 * 60);

            Assert.IsType<GameModeTDM>(game.GameMode);
            Assert.Equal(2, game.GameMode.ModeInfo.ID);
            Assert.Equal(game.Map.ID, game.GameMode.MapID);
            Assert.Equal(3, game.Players.Count);
            Assert.All(game.Players, p => Assert.NotEqual(GameTeam.None, p.Team));
        }

        [Fact]
        public void AtGameOverEachPlayerIsSentTheRoundStatsOfTheirKillsAndDeaths()
        {
            IDataService data = new DataService();
            var ffa = new GameMode { ID = 1, Key = "FFA", Asset = "GameModeFFA", GoalLimit = 2, TimeLimit = 8, MapList = "1" };
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(1), ffa, Floor());
            NorviRioCore game = room.GameInstance;
            // Two clients on the server's connections, which carry what the room sends them
            var connections = new List<LocalConnection>();
            var players = new List<BasePlayerController>();
            for (ulong id = 1; id <= 2; id++)
            {
                connections.Add(new LocalConnection(null, null, 0));
                var client = new ServerClient(id, new byte[256], null, connections[^1]);
                room.AddClient(client);
                players.Add(SimulationTests.Join(room, client));
                players[^1].EquippedPerk = data.GetPerk(1); // as a user's player has
                players[^1].Loadouts.Add(new LoadoutInfo(data.GetWeapon(1), data.GetWeapon(21)));
            }
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Progress, 30 * 60);

            // Bob dies to Alice twice, the mode's goal, and the round is over.
            Weapon blaster = data.GetWeapon(1);
            for (int i = 0; i < 2; i++)
                game.NotifyPlayerDeath(new PlayerDeathInfo { Victim = players[1], Instigator = players[0], WeaponInfo = blaster });
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.GameOver, 3);
            foreach (IServerClient client in room.Clients)
                ((ServerClient)client).Flush();

            // As ZalbenexClientService.OnRoundStatsReceived reads it: won, tied, kills, deaths, assists, suicides,
            // medals, score, accuracy, best streak, valor, bounty, killed bounty
            var stats = connections.Select(c =>
            {
                Packet packet;
                while (c.ReceiveOnClient(out packet) && (packet.Kind != PacketKind.Message || packet.MessageType != MsgType.MsgRoundStats)) { }
                Assert.NotNull(packet);
                using (DataReader reader = DataReader.Get(packet.Data, packet.Data.Length))
                    return (Won: reader.ReadBool(), Tie: reader.ReadBool(), Kills: reader.ReadInt32(), Deaths: reader.ReadInt32(),
                        Assists: reader.ReadInt32(), Suicides: reader.ReadInt32(), Medals: reader.ReadInt32(), Score: reader.ReadInt32());
            }).ToList();
            Assert.Equal((true, false, 2, 0), (stats[0].Won, stats[0].Tie, stats[0].Kills, stats[0].Deaths));
            Assert.Equal((false, false, 0, 2), (stats[1].Won, stats[1].Tie, stats[1].Kills, stats[1].Deaths));
            // First blood and the double kill, whose points are in Alice's score
            Assert.Equal(2, stats[0].Medals);
            Assert.Equal(players[0].Score, stats[0].Score);
            Assert.True(stats[0].Score > 2 * (int)game.Config.XPBase);
        }

        // Free for all is won by kills, as its goal and the end panel count them: first blood's points break no tie of a kill each
        [Fact]
        public void AFreeForAllRoundIsWonByKillsNotPoints()
        {
            IDataService data = new DataService();
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(1), Floor());
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1), bob = SimulationTests.Join(room, 2), carol = SimulationTests.Join(room, 3);
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Progress, 30 * 60);
            Weapon blaster = data.GetWeapon(1);
            game.NotifyPlayerDeath(new PlayerDeathInfo { Victim = carol, Instigator = alice, WeaponInfo = blaster });
            game.NotifyPlayerDeath(new PlayerDeathInfo { Victim = carol, Instigator = bob, WeaponInfo = blaster });
            Assert.True(alice.Score > bob.Score);
            Assert.Null(game.GameMode.GetWinningPlayer(out bool tie));
            Assert.True(tie);

            game.NotifyPlayerDeath(new PlayerDeathInfo { Victim = alice, Instigator = bob, WeaponInfo = blaster });
            Assert.Same(bob, game.GameMode.GetWinningPlayer(out tie));
            Assert.False(tie);
        }

        [Fact]
        public void ANukeGrabbedAndCarriedToTheCapturePointScoresForTheCarriersTeam()
        {
            IDataService data = new DataService();
            var nuke = new GameMode { ID = 3, Key = "NUKE", Asset = "GameModeCaptureTheNuke", GoalLimit = 3, TimeLimit = 8, IsTeamBased = true, MapList = "1" };
            // The nuke appears at the left spawn, the capture point three steps to the right of it.
            SceneInfo scene = Floor(new SceneAnchor("nuke", "BombSpawn", new Vector2D(-8f, 0.6f)), new BombCaptureAnchor { Position = new Vector2D(-5f, 1f) });
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(2), nuke, scene);
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);
            BasePlayerController bob = SimulationTests.Join(room, 2);
            Assert.NotEqual(alice.Team, bob.Team);
            StartRound(room, data, alice, bob);
            var pawns = game.Players.Select(p => (CharacterEntity)p.ControlledEntity).ToList();
            CharacterEntity carrier = pawns.Single(p => p.Position.X < 0f);
            var nukes = new List<BombPickup>();
            double start = game.Engine.NetworkTime;

            // No nuke for the first seconds of the round, then one at the nuke spawn; the pawn standing there takes it.
            SimulationTests.RunUntil(room, () => { nukes.Clear(); game.GetEntitiesOfType(nukes); return nukes.Count > 0; }, 30 * 10);
            Assert.InRange(game.Engine.NetworkTime - start, GameModeCaptureTheNuke.BOMB_SPAWN_TIME, GameModeCaptureTheNuke.BOMB_SPAWN_TIME + 0.2);
            Assert.Equal(0, game.GameMode.Team1Score + game.GameMode.Team2Score);
            Step(room);
            Assert.True(carrier.IsCarryingBomb);

            // Walking it to the capture point scores once for the carrier's team.
            carrier.Position = new Vector2D(-5.5f, carrier.Position.Y);
            Step(room);
            Assert.False(carrier.IsCarryingBomb);
            Assert.Equal(1, carrier.Owner.Team == GameTeam.Team1 ? game.GameMode.Team1Score : game.GameMode.Team2Score);
            Assert.Equal(0, carrier.Owner.Team == GameTeam.Team1 ? game.GameMode.Team2Score : game.GameMode.Team1Score);
        }

        // The entity manifest shipped with the game.
        /// <summary>
        /// A game server of four rooms on the maps' small arenas, started, whose backend answers the user check for the token
        /// tok-7 with the user data <paramref name="seven"/> and for any other with <paramref name="other"/> (none when empty).
        /// </summary>
        private static (ZalbenexServer, CallbackDispatcher, ulong, byte[]) StartServer(IDataService data, string manifest, string seven, string other)
        {
            foreach (int mapID in new[] { 1, 2 })
                SimulationTests.WriteArena(data.GetMap(mapID), SimulationTests.SmallScene());
            var dispatcher = new CallbackDispatcher();
            var api = new APIService(null, null, null, data, new APISettings { ServerURL = "https://backend" }, dispatcher);
            api.RedirectPost((url, json, onAnswer, timeout) =>
                onAnswer("{\"success\":true,\"data\":[" + (json.Contains("\"tok-7\"") ? seven : other) + "]}", 200));
            ulong protocolID = 0x4E52;
            byte[] key = RandomNumberGenerator.GetBytes(32);
            var server = new ZalbenexServer(4, 30, api, data, false, 1, manifest, protocolID, key, "127.0.0.1", string.Empty, 0, 0, null, null, 0,
                new StorageService(), dispatcher, new SBMLog("server"), null, null);
            server.Start(false);
            return (server, dispatcher, protocolID, key);
        }

        private static string ShippedManifest() => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "EntityManifest.json"));

        /// <summary>
        /// A quick play room of The Nuke on the first map's shipped arena, with the shipped entity manifest.
        /// </summary>
        private static ZalbenexRoom ShippedNukeRoom(IDataService data)
        {
            byte[] arena = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Arena", data.GetMap(1).Asset + ".dat"));
            var scene = new SceneInfo();
            using (DataReader reader = DataReader.Get(arena, arena.Length))
                scene.Deserialize(reader);
            return CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(3), scene, ShippedManifest());
        }

        [Fact]
        public void TheShippedNukeRoundOnTheShippedArenaSpawnsTheBombTheCapturePointsAndEachPickup()
        {
            IDataService data = new DataService();
            ZalbenexRoom room = ShippedNukeRoom(data);
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);
            BasePlayerController bob = SimulationTests.Join(room, 2);
            alice.EquippedPerk = bob.EquippedPerk = data.GetPerk(1);
            StartRound(room, data, alice, bob);
            Assert.IsType<GameModeCaptureTheNuke>(game.GameMode);
            var capturePoints = new List<BombCapturePointEntity>();
            game.GetEntitiesOfType(capturePoints);
            Assert.Equal(2, capturePoints.Count);

            // The nuke first, then the arena's pickups all at once
            var pickups = new List<PickupBase>();
            SimulationTests.RunUntil(room, () => { pickups.Clear(); game.GetEntitiesOfType(pickups); return pickups.Count > 1; }, 30 * 12);
            Assert.Single(pickups.OfType<BombPickup>());
            Assert.Equal(new[] { SpawnItemType.Health, SpawnItemType.Shields, SpawnItemType.DoubleDamage, SpawnItemType.Invisibility, SpawnItemType.PerkCharge },
                pickups.Where(p => !(p is BombPickup)).Select(p => p.PickupType).OrderBy(t => t));
        }

        [Fact]
        public void OnTheShippedArenaABotFollowsItsWaypointsToTheNukeAndScoresIt()
        {
            IDataService data = new DataService();
            ZalbenexRoom room = ShippedNukeRoom(data);
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);
            BotPlayerController bot = game.Players.OfType<BotPlayerController>().Single();
            alice.EquippedPerk = data.GetPerk(1);
            StartRound(room, data, alice);

            // Alice stands still; the bot walks the arena's waypoints to the nuke and carries it to a capture point.
            SimulationTests.RunUntil(room, () => game.GameMode.Team1Score + game.GameMode.Team2Score > 0, 30 * 60);
            Assert.Equal(1, bot.Team == GameTeam.Team1 ? game.GameMode.Team1Score : game.GameMode.Team2Score);
        }

        [Fact]
        public void AFullyChargedSentryPerkSpawnsItsRobotWhichFiresAtTheEnemyAndNotAtItsOwner()
        {
            IDataService data = new DataService();
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(1), Floor(), ShippedManifest());
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);
            BotPlayerController bot = game.Players.OfType<BotPlayerController>().Single();
            alice.EquippedPerk = data.GetPerk(1);
            bot.EquippedPerk = data.GetPerk((int)PerkType.SentryMachinegun);
            StartRound(room, data, alice);

            // A full charge reads as full where the client's HUD and input devices compare it with 1
            bot.AddPerkCharge(game.Config.PerkChargeMax);
            Assert.Equal(1f, bot.GetEntityState<NorviRio.Data.PlayerControllerNetState>(null, true).PerkCharge);
            var robots = new List<SentryRobotBase>();
            SimulationTests.RunUntil(room, () => { robots.Clear(); game.GetEntitiesOfType(robots); return robots.Count > 0; }, 30 * 5);
            SentryRobotBase sentry = Assert.Single(robots);
            Assert.Same(bot, sentry.Owner);
            Assert.Equal((int)PerkType.SentryMachinegun, sentry.VisualID);

            // In free for all nobody shares a team: the sentry leaves itself and its owner alone, and shoots Alice once she is in its range
            var aliceHits = new List<int>();
            var alicePawn = (CharacterEntity)alice.ControlledEntity;
            alicePawn.OnTookDamage += damage => aliceHits.Add(((BaseData)damage.WeaponInfo).ID);
            alicePawn.SetPosition(new Vector2D(sentry.Position.X > 0f ? -9.5f : 9.5f, 1f));
            SimulationTests.RunUntil(room, () => false, 30);
            Assert.Equal(0, sentry.GetEntityState<NorviRio.Data.SentryRobotNetState>(null, false).ShotSequence);
            alicePawn.SetPosition(sentry.Position + new Vector2D(sentry.Position.X > 0f ? -4f : 4f, 0.5f));
            SimulationTests.RunUntil(room, () => aliceHits.Contains(sentry.WeaponID), 30 * 3);
            Assert.Contains(sentry.WeaponID, aliceHits);
        }

        [Fact]
        public void APawnTouchingAPickupGetsItsTimedEffectAndThePickupComesBackAfterItsRespawnTime()
        {
            IDataService data = new DataService();
            // Double damage (2 s, as its template says) at the left spawn, back 4 s after it was taken.
            var spawner = new ItemSpawnAnchor { ItemType = SpawnItemType.DoubleDamage, Position = new Vector2D(-8f, 0.6f), MinInitialSpawnTime = 0f, MaxInitialSpawnTime = 0f, RespawnTime = 4f };
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(1), Floor(spawner));
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);
            BasePlayerController bob = SimulationTests.Join(room, 2);
            StartRound(room, data, alice, bob);
            CharacterEntity taker = game.Players.Select(p => (CharacterEntity)p.ControlledEntity).Single(p => p.Position.X < 0f);
            CharacterEntity other = game.Players.Select(p => (CharacterEntity)p.ControlledEntity).Single(p => p.Position.X > 0f);

            // The times at which the pawn standing on the spawner gains and loses double damage.
            var changes = new List<double>();
            bool had = taker.DoubleDamageEnabled;
            for (int i = 0; i < 30 * 7; i++)
            {
                Step(room);
                if (taker.DoubleDamageEnabled != had)
                    changes.Add(game.Engine.NetworkTime);
                had = taker.DoubleDamageEnabled;
            }

            // Taken at once, worn off after its duration, taken again once it has respawned.
            Assert.Equal(4, changes.Count);
            Assert.InRange(changes[1] - changes[0], 2.0, 2.1);
            Assert.InRange(changes[2] - changes[0], 4.0, 4.1);
            Assert.False(other.DoubleDamageEnabled);
        }

        // The double damage of a pawn killed with it falls, comes to rest on the floor and sleeps there; it says that it was
        // dropped, on the server and on a client given its state, and one that spawned at its anchor says that it was not
        [Fact]
        public void ADroppedPickupComesToRestAndSleepsAndOnlyItSaysThatItWasDropped()
        {
            IDataService data = new DataService();
            var spawner = new ItemSpawnAnchor { ItemType = SpawnItemType.DoubleDamage, Position = new Vector2D(0f, 0.6f), MinInitialSpawnTime = 0f, MaxInitialSpawnTime = 0f, RespawnTime = 4f };
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(1), Floor(spawner));
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);
            StartRound(room, data, alice, SimulationTests.Join(room, 2));
            var pawn = (CharacterEntity)alice.ControlledEntity;
            pawn.SendMessage(new DoubleDamageMessage { Duration = 10f });
            // Killed once no longer invincible after the spawn
            for (int i = 0; i < 30 * 3; i++)
                Step(room);
            pawn.SendMessage(new DamageMessage(1000, 0f, false, null, null, null, Vector2D.Zero));
            var pickups = new List<DoubleDamagePickup>();
            game.GetEntitiesOfType(pickups);
            PickupBase dropped = pickups.Single(p => !p.Sleeping), anchored = pickups.Single(p => p.Sleeping);

            for (int i = 0; i < 30 * 4; i++)
                Step(room);
            Assert.True(dropped.Sleeping);
            var client = new NorviRioCore(data, null, new GameClient(false), null, null, null);
            foreach (PickupBase pickup in new[] { dropped, anchored })
            {
                var copy = (PickupBase)pickup.Clone();
                client.Register(copy);
                copy.ApplyState(pickup.CaptureState(null, true), game.Engine.NetworkTime);
                Assert.Equal(pickup == dropped, pickup.WasDropped);
                Assert.Equal(pickup == dropped, copy.WasDropped);
            }
        }

        [Fact]
        public void ABotMakingUpTheNumbersHuntsAndShootsTheHumanPlayer()
        {
            IDataService data = new DataService();
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(1), Floor());
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);
            // Quick play needs two players: a bot takes the empty place, and the round starts.
            BotPlayerController bot = game.Players.OfType<BotPlayerController>().Single();
            alice.Loadouts.Add(new LoadoutInfo(data.GetWeapon(1), data.GetWeapon(21)));
            // Straight shots only (a lobbed grenade would reach her over the wall from the bot's spawn)
            bot.Loadouts.Clear();
            bot.Loadouts.Add(new LoadoutInfo(data.GetWeapon(1), data.GetWeapon(1)));
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Starting, 30);
            SimulationTests.SelectLoadout(room, alice);
            SimulationTests.RunUntil(room, () => alice.ControlledEntity != null && bot.ControlledEntity != null, 30 * 15);
            var target = (CharacterEntity)alice.ControlledEntity;
            var pawn = (CharacterEntity)bot.ControlledEntity;
            Assert.NotNull(pawn);
            Vector2D spawn = pawn.Position;

            // Alice stands still; the bot comes for her and fires until she is hit.
            var hits = new List<DamageMessage>();
            target.OnTookDamage += dmg => hits.Add(dmg);
            SimulationTests.RunUntil(room, () => hits.Count > 0, 30 * 120);
            Assert.NotEmpty(hits);
            Assert.Same(bot, hits[0].Instigator);
            Assert.NotNull(hits[0].Projectile);
            Assert.True(hits[0].Damage > 0);
            Assert.True((pawn.Position - spawn).Magnitude > 1f || !pawn.IsAlive, "the bot never moved");
        }

        [Fact]
        public void AMapsArenaFileLoadsItsAnchorsNavigationAndCollisionIntoTheArena()
        {
            IDataService data = new DataService();
            NorviRioCore game = CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(1), Floor()).GameInstance;
            // Map 2's arena: the small scene's floor and wall, a team spawn, an item spawner, a jumper, a kill height, two linked waypoints.
            SceneInfo scene = SimulationTests.SmallScene();
            scene.Anchors.Add(new PlayerSpawnAnchor { Position = new Vector2D(-5f, 1f), Team = GameTeam.Team2 });
            scene.Anchors.Add(new ItemSpawnAnchor { Position = new Vector2D(0f, 1f), ItemType = SpawnItemType.Shields, RespawnTime = 25f });
            scene.Anchors.Add(new JumpAnchor { Position = new Vector2D(6f, 0.5f), Force = 20f, Angle = 80f });
            scene.Anchors.Add(new KillHeightAnchor { Position = new Vector2D(0f, -5f) });
            scene.Navigation.Waypoints.Add(new SceneNavigationWaypoint { WaypointID = 0, IsGrounded = true, Position = new Vector2D(-5f, 1f), Neighbors = { 1 } });
            scene.Navigation.Waypoints.Add(new SceneNavigationWaypoint { WaypointID = 1, IsGrounded = false, Position = new Vector2D(2f, 6f), Neighbors = { 0 } });
            SimulationTests.WriteArena(data.GetMap(2), scene);

            game.LoadMap(2);
            Arena arena = game.GameArena;
            Assert.Equal(GameTeam.Team2, Assert.IsType<PlayerSpawnAnchor>(arena.Anchors[0]).Team);
            var item = Assert.IsType<ItemSpawnAnchor>(arena.Anchors[1]);
            Assert.Equal((SpawnItemType.Shields, 25f), (item.ItemType, item.RespawnTime));
            var jumpers = new List<JumpAnchor>();
            arena.QueryJumpers(jumpers, new AABB2D { Center = new Vector2D(6f, 0f), Extents = new Vector2D(2f, 2f) });
            Assert.Equal(20f, Assert.Single(jumpers).Force);
            Assert.Equal(-5f, arena.KillHeightAnchor.Position.Y);
            GraphNode ground = arena.NavGraph.GetClosestNode(new Vector2D(-4f, 1f));
            Assert.True(ground.IsGrounded);
            Assert.False(Assert.Single(ground.Neighbors).IsGrounded);
            Vector2D from = new Vector2D(0f, 2f), to = new Vector2D(9f, 2f);
            Assert.True(arena.Raycast(ref from, ref to, ~0, out RayHit2D hit));
            Assert.Equal(3f, hit.Distance, 3);

            // Map 1 has no kill height: none is left over from map 2.
            game.LoadMap(1);
            Assert.Equal(2, game.GameArena.Anchors.Count);
            Assert.Null(game.GameArena.KillHeightAnchor);
        }

        [Fact]
        public void GameServerOpensARoomForEachPlaylistAndAdmitsOnlyUsersTheBackendAuthenticates()
        {
            IDataService data = new DataService();
            // The backend knows user 7 by the token tok-7 and no one else.
            (ZalbenexServer server, CallbackDispatcher dispatcher, ulong protocolID, byte[] key) = StartServer(data, SimulationTests.Manifest(
                ("GameModeFFA", new GameModeFFA()), ("GameModeTDM", new GameModeTDM()), ("PlayerController", new BasePlayerController()),
                ("PlayerCharacter", new CharacterEntity())), "{\"user_id\":7,\"alias\":\"Alice\"}", "");
            try
            {
                // One room for each visible playlist, playing its first mode on that mode's first map.
                var rooms = server.Server.Rooms.Cast<ZalbenexRoom>().ToList();
                Assert.Equal(new[] { 1, 2 }, rooms.Select(r => r.GameInstance.Playlist.ID));
                Assert.Equal(new[] { "GameModeFFA", "GameModeTDM" }, rooms.Select(r => r.GameInstance.GameMode.ModeInfo.Asset));
                Assert.Equal(new[] { 1, 2 }, rooms.Select(r => r.GameInstance.Map.ID));

                var gameServer = (GameServer)server.Server;
                ServerClientApproval alice = gameServer.RequestConnection(ConnectToken(protocolID, key, 7, "tok-7"));
                ServerClientApproval mallory = gameServer.RequestConnection(ConnectToken(protocolID, key, 8, "forged"));
                // Both wait for the backend's answer, which reaches the server on its main loop.
                Assert.Equal(ApprovalState.Pending, alice.State);
                Assert.Equal(ApprovalState.Pending, mallory.State);
                dispatcher.Update();
                gameServer.Update(0f);

                Assert.Equal(ApprovalState.Approved, alice.State);
                Assert.Same(rooms[0], alice.Client.Room);
                Assert.Equal(7, server.GetUserID(alice.Client));
                Assert.Equal("Alice", server.GetUserData(alice.Client).Data.Alias);
                Assert.True(server.GetUserData(alice.Client).IsAuthenticated);
                Assert.Equal(ApprovalState.Denied, mallory.State);
                Assert.Null(mallory.Client.Room);
                Assert.Null(server.GetUserData(mallory.Client));

                // A custom game's host (room -2: free for all on map 1, four players) is as authenticated, in the new room
                ServerClientApproval host = gameServer.RequestConnection(ConnectToken(protocolID, key, 7, "tok-7", 0, -2, 1, 1, 4, 0, 0));
                dispatcher.Update();
                gameServer.Update(0f);
                Assert.Equal(ApprovalState.Approved, host.State);
                Assert.DoesNotContain(host.Client.Room, rooms);
                Assert.True(server.GetUserData(host.Client).IsAuthenticated);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void OnlineAtGameOverTheBackendTakesEachUsersRoundAndTheStatsCarryItsValorAndInventoryUpdates()
        {
            IDataService data = new DataService();
            foreach (int mapID in new[] { 1, 2 })
                SimulationTests.WriteArena(data.GetMap(mapID), SimulationTests.SmallScene());
            // The backend: the server's token, one Team Battle room, user 7, and its rewards of the round
            var dispatcher = new CallbackDispatcher();
            var api = new APIService(null, null, null, data, new APISettings { ServerURL = "https://backend" }, dispatcher);
            var posted = new List<(string Url, string Json)>();
            api.RedirectPost((url, json, onAnswer, timeout) =>
            {
                posted.Add((url, json));
                string answer = url.EndsWith("/server/authenticate") ? "{\"server_id\":3,\"server_token\":\"st\"}"
                    : url.EndsWith("/rooms/create") ? "[{\"room_id\":5,\"playlist_id\":2,\"game_mode_id\":2,\"map_id\":2}]"
                    : url.EndsWith("/users/authenticate") ? "[{\"user_id\":7,\"alias\":\"Alice\",\"perk_id\":1,\"directive_ids\":[1,3],"
                        + "\"loadout\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}]}]"
                    : url.EndsWith("/users/results") ? "[{\"user_id\":7,\"valor_delta\":-15,\"inventory\":[{\"path\":\"profile.xp\",\"amount\":1150},"
                        + "{\"path\":\"profile.kd_round1\",\"amount\":0.5},{\"path\":\"profile.winloss_history\",\"amount\":\"LW\"},{\"path\":\"bounty_slots(2).is_full\",\"amount\":true}]}]"
                    : "null";
                onAnswer("{\"success\":true,\"data\":" + answer + "}", 200);
            });
            ulong protocolID = 0x4E52;
            byte[] key = RandomNumberGenerator.GetBytes(32);
            var server = new ZalbenexServer(4, 30, api, data, false, 1, Manifest, protocolID, key, "127.0.0.1", string.Empty, 0, 0, null, null, 0,
                new StorageService(), dispatcher, new SBMLog("server"), null, null);
            server.Start(1, true, false, false);
            dispatcher.Update();
            try
            {
                var gameServer = (GameServer)server.Server;
                var connection = new LocalConnection(null, null, 0);
                ServerClientApproval approval = gameServer.RequestConnection(ConnectToken(protocolID, key, 7, "tok-7"), connection);
                dispatcher.Update();
                gameServer.Update(0f);
                var room = (ZalbenexRoom)approval.Client.Room;
                BasePlayerController alice = SimulationTests.Join(room, approval.Client);
                room.GameInstance.Engine.ExecuteCommand("/sv_start_game");
                SimulationTests.RunUntil(room, () => room.GameInstance.GameMode.State == GameState.Progress, 30 * 15);
                // Alice kills the enemy bot, which wins her team the team deathmatch
                BasePlayerController bot = room.GameInstance.Players.Single(p => !p.IsHuman && !p.CompareTeam(alice));
                room.GameInstance.NotifyPlayerDeath(new PlayerDeathInfo { Victim = bot, Instigator = alice, WeaponInfo = data.GetWeapon(1) });
                room.GameInstance.Engine.ExecuteCommand("/sv_end_game");
                ((ServerClient)approval.Client).Flush();

                // What the backend was told: the user's round in the ranked playlist, with the server's credentials, the seconds
                // played, her directives' progress: the kill (directive 1) and the won team deathmatch (directive 3), the kill's medal
                // (First Blood, 1) and the kill by her weapon (the Blaster, 1)
                JObject results = JObject.Parse(posted.Single(p => p.Url == "https://backend/server/users/results").Json);
                Assert.Equal("st", (string)results["auth"]["server_token"]);
                Assert.Equal((7, 2, 1), ((int)results["data"][0]["user_id"], (int)results["data"][0]["playlist_id"], (int)results["data"][0]["kills"]));
                Assert.InRange((int)results["data"][0]["time_played"], 10, 11); // the countdown's ten seconds, and the round's first tick
                Assert.Equal(new[] { (1, 1), (3, 1) }, results["data"][0]["directives"].Select(d => ((int)d["id"], (int)d["progress_amount"])));
                Assert.Equal(new[] { (1, 1) }, results["data"][0]["medal_amounts"].Select(m => ((int)m["id"], (int)m["amount"])));
                Assert.Equal(new[] { (1, 1) }, results["data"][0]["weapon_kills"].Select(w => ((int)w["id"], (int)w["weapon_kills"])));

                // The round stats, as ZalbenexClientService.OnRoundStatsReceived reads them, carry the backend's answer
                Packet packet;
                while (connection.ReceiveOnClient(out packet) && (packet.Kind != PacketKind.Message || packet.MessageType != MsgType.MsgRoundStats)) { }
                Assert.NotNull(packet);
                var updates = new List<(string, uint, object)>();
                int valor;
                using (DataReader reader = DataReader.Get(packet.Data, packet.Data.Length))
                {
                    reader.ReadBool();
                    reader.ReadBool();
                    for (int i = 0; i < 8; i++)
                        reader.ReadInt32();
                    valor = reader.ReadInt32();
                    reader.ReadBool();
                    reader.ReadBool();
                    for (int count = reader.ReadByte(); count > 0; count--)
                    {
                        string path = reader.ReadString();
                        uint type = reader.ReadBits(2);
                        updates.Add((path, type, type == 0 ? reader.ReadInt32() : type == 1 ? (float)reader.ReadDouble() : reader.ReadString()));
                    }
                }
                Assert.Equal((-15, -15), (valor, alice.ValorDelta));
                Assert.Equal(new (string, uint, object)[] { ("profile.xp", 0u, 1150), ("profile.kd_round1", 1u, 0.5f), ("profile.winloss_history", 2u, "LW"),
                    ("bounty_slots(2).is_full", 0u, 1) }, updates);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AnAdministratorsChatCommandRunsOnTheRoomsGameAndAnotherUsersDoesNot()
        {
            IDataService data = new DataService();
            // The backend's user check: user 7 is an administrator, user 8 is not.
            (ZalbenexServer server, CallbackDispatcher dispatcher, ulong protocolID, byte[] key) = StartServer(data, Manifest,
                "{\"user_id\":7,\"alias\":\"Alice\",\"is_admin\":1,\"directive_ids\":[]}", "{\"user_id\":8,\"alias\":\"Mallory\",\"is_admin\":0,\"directive_ids\":[]}");
            try
            {
                var gameServer = (GameServer)server.Server;
                var players = new List<BasePlayerController>();
                foreach (int userID in new[] { 7, 8 })
                {
                    ServerClientApproval approval = gameServer.RequestConnection(ConnectToken(protocolID, key, userID, "tok-" + userID));
                    dispatcher.Update();
                    gameServer.Update(0f);
                    var room = (ZalbenexRoom)approval.Client.Room;
                    players.Add(SimulationTests.Join(room, approval.Client));
                }
                BasePlayerController alice = players[0], mallory = players[1];

                // The debug menu's god mode, sent as a chat line by each
                Chat((ZalbenexRoom)mallory.OwnerClient.Room, mallory, $"/sv_god {mallory.PlayerID} true");
                Chat((ZalbenexRoom)alice.OwnerClient.Room, alice, $"/sv_god {alice.PlayerID} true");

                Assert.True(alice.GodMode);
                Assert.False(mallory.GodMode);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void TheDebugMenusBotCommandsAddBotsSetHowTheyPlayAndRemoveThemAll()
        {
            IDataService data = new DataService();
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(1), Floor());
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);

            // One bot makes up quick play's numbers; two more come, and all stand still
            Assert.True(game.Engine.ExecuteCommand("/sv_add_bot 2"));
            Assert.True(game.Engine.ExecuteCommand("/sv_bot_difficulty still"));
            List<BotPlayerController> bots = game.Players.OfType<BotPlayerController>().ToList();
            Assert.Equal(3, bots.Count);
            Assert.All(bots, bot => Assert.Equal(BotBehavior.Still, bot.Behavior));

            // The menu's "remove all": the human stays
            Assert.True(game.Engine.ExecuteCommand("/sv_remove_bot 100"));
            Assert.Equal(new[] { alice }, game.Players);
        }

        [Fact]
        public void TheDebugMenusRoundCommandsStartTheRoundMoveItsClockEndItAndChangeTheMap()
        {
            IDataService data = new DataService();
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(1), Floor());
            NorviRioCore game = room.GameInstance;
            BasePlayerController alice = SimulationTests.Join(room, 1);
            game.Engine.ExecuteCommand("/sv_remove_bot 1");
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Skirmish, 30);
            Step(room);
            Assert.Equal(GameState.Skirmish, game.GameMode.State); // one player: the round waits for more

            game.Engine.ExecuteCommand("/sv_start_game");
            Assert.Equal(GameState.Starting, game.GameMode.State);
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Progress, 30 * 15);
            double left = game.GameMode.GameTimer;
            game.Engine.ExecuteCommand("/sv_add_time 60");
            Assert.Equal(left + 60, game.GameMode.GameTimer, 3);

            // A map the catalog doesn't have changes nothing
            game.Engine.ExecuteCommand("/sv_change_map 4");
            Assert.Equal((1, GameState.Progress), (game.Map.ID, game.GameMode.State));

            game.Engine.ExecuteCommand("/sv_end_game");
            Assert.Equal(GameState.GameOver, game.GameMode.State);
            game.Engine.ExecuteCommand("/sv_change_map 2");
            SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Skirmish, 30);
            Assert.Equal((2, 2, GameState.Skirmish), (game.Map.ID, game.GameMode.MapID, game.GameMode.State));
            Assert.Same(alice, Assert.Single(game.Players));
        }

        // The messages of a type that the room sent a client on its connection, each one's data
        private static List<byte[]> Sent(ZalbenexRoom room, LocalConnection connection, ushort messageType)
        {
            foreach (IServerClient client in room.Clients)
                ((ServerClient)client).Flush();
            var sent = new List<byte[]>();
            while (connection.ReceiveOnClient(out Packet packet))
            {
                if (packet.Kind == PacketKind.Message && packet.MessageType == messageType)
                    sent.Add(packet.Data);
            }
            return sent;
        }

        // A client on its own connection in the room, joined as a player
        private static (BasePlayerController, LocalConnection) JoinOnConnection(ZalbenexRoom room, IServerClient client)
        {
            return (SimulationTests.Join(room, client), ((ServerClient)client).Connection);
        }

        // The backend's user data holds a bounty and its time (seconds since the epoch): Alice's is due, so once the round is played
        // she gets the enemy as her target and is told it, the bounty's rarity and its expiry; Bob's comes in an hour, so he has none.
        // Alice kills Bob, wins the bounty and the round's stats say so
        [Fact]
        public void APlayerWhoseDataHoldsABountyGetsATargetInTheRoundAndWinsTheBountyByKillingIt()
        {
            IDataService data = new DataService();
            long inAnHour = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
            (ZalbenexServer server, CallbackDispatcher dispatcher, ulong protocolID, byte[] key) = StartServer(data, Manifest,
                "{\"user_id\":7,\"alias\":\"Alice\",\"perk_id\":1,\"has_bounty\":true,\"bounty_rarity\":2,\"bounty_time\":0,\"directive_ids\":[],\"loadout\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}]}",
                "{\"user_id\":8,\"alias\":\"Bob\",\"perk_id\":1,\"has_bounty\":true,\"bounty_rarity\":1,\"bounty_time\":" + inAnHour + ",\"directive_ids\":[],\"loadout\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}]}");
            try
            {
                var gameServer = (GameServer)server.Server;
                var joined = new List<(BasePlayerController Player, LocalConnection Connection)>();
                foreach (int userID in new[] { 7, 8 })
                {
                    byte[] token = ConnectToken(protocolID, key, userID, "tok-" + userID);
                    ServerClientApproval approval = gameServer.RequestConnection(token, new LocalConnection(token, null, 0));
                    dispatcher.Update();
                    gameServer.Update(0f);
                    joined.Add(JoinOnConnection((ZalbenexRoom)approval.Client.Room, approval.Client));
                }
                (BasePlayerController alice, LocalConnection aliceConnection) = joined[0];
                (BasePlayerController bob, LocalConnection bobConnection) = joined[1];
                var room = (ZalbenexRoom)alice.OwnerClient.Room;
                NorviRioCore game = room.GameInstance;
                SimulationTests.RunUntil(room, () => game.GameMode.State == GameState.Starting, 30 * 60);
                Assert.Null(alice.BountyTarget); // not before the round is played
                StartRound(room, data, alice, bob);
                Step(room);

                Assert.Same(bob, alice.BountyTarget);
                Assert.Null(bob.BountyTarget);
                byte[] available = Assert.Single(Sent(room, aliceConnection, MsgType.MsgBountyAvailable));
                using (DataReader reader = DataReader.Get(available, available.Length))
                {
                    // As ZalbenexClientService.OnBountyAvailable reads it: the target, the rarity, the expiry
                    Assert.Equal(bob.PlayerID, reader.ReadUInt16());
                    Assert.Equal(2, reader.ReadVarInt32());
                    Assert.InRange(reader.ReadDouble() - game.Engine.NetworkTime, NorviRioCore.BountyDuration - 0.1, NorviRioCore.BountyDuration);
                }
                Assert.Empty(Sent(room, bobConnection, MsgType.MsgBountyAvailable));

                game.NotifyPlayerDeath(new PlayerDeathInfo { Victim = bob, Instigator = alice, WeaponInfo = data.GetWeapon(1) });
                Assert.Null(alice.BountyTarget);
                Assert.Single(Sent(room, aliceConnection, MsgType.MsgBountyCompleted));
                game.Engine.ExecuteCommand("/sv_end_game");
                byte[] stats = Assert.Single(Sent(room, aliceConnection, MsgType.MsgRoundStats));
                using (DataReader reader = DataReader.Get(stats, stats.Length))
                {
                    // Won, tied, then nine counts before the bounty and whether it was killed
                    reader.ReadBool();
                    reader.ReadBool();
                    for (int i = 0; i < 9; i++)
                        reader.ReadInt32();
                    Assert.Equal((true, true), (reader.ReadBool(), reader.ReadBool()));
                }
            }
            finally
            {
                server.Stop();
            }
        }

        // A bounty (the debug menu's, forced) not won in its time is lost as expired, one whose target leaves as escaped: each
        // time the player is told why and the loss is the round's bounty result
        [Fact]
        public void ABountyNotWonInTimeExpiresAndOneWhoseTargetLeavesEscapes()
        {
            IDataService data = new DataService();
            ZalbenexRoom room = CreateRoom(data, data.GetPlaylist(1), data.GetGameMode(1), Floor());
            NorviRioCore game = room.GameInstance;
            var client = new ServerClient(1, new byte[256], null, new LocalConnection(null, null, 0));
            room.AddClient(client);
            (BasePlayerController alice, LocalConnection connection) = JoinOnConnection(room, client);
            BasePlayerController bob = SimulationTests.Join(room, 2);
            alice.EquippedPerk = bob.EquippedPerk = data.GetPerk(1); // as a user's player has
            StartRound(room, data, alice, bob);

            // As ZalbenexClientService.OnBountyLost reads it: one bit
            Func<BountyLostStatus> lost = () =>
            {
                byte[] message = Assert.Single(Sent(room, connection, MsgType.MsgBountyLost));
                using (DataReader reader = DataReader.Get(message, message.Length))
                    return (BountyLostStatus)reader.ReadBits(1);
            };

            game.Engine.ExecuteCommand($"/sv_force_bounty {alice.PlayerID}");
            double start = game.Engine.NetworkTime;
            Assert.Same(bob, alice.BountyTarget);
            SimulationTests.RunUntil(room, () => alice.BountyTarget == null, 30 * 61);
            Assert.InRange(game.Engine.NetworkTime - start, NorviRioCore.BountyDuration, NorviRioCore.BountyDuration + 0.1);
            Assert.Equal(BountyLostStatus.BountyExpired, lost());
            Assert.Equal((false, BountyLostStatus.BountyExpired), (alice.BountyResult.Value.WonBounty, alice.BountyResult.Value.LostStatus));

            game.Engine.ExecuteCommand($"/sv_force_bounty {alice.PlayerID}");
            Assert.Same(bob, alice.BountyTarget);
            bob.OwnerClient.Disconnect("left");
            Assert.Null(alice.BountyTarget);
            Assert.Equal(BountyLostStatus.BountyLeft, lost());
            Assert.Equal(BountyLostStatus.BountyLeft, alice.BountyResult.Value.LostStatus);
        }
    }
}
