/*
 * Checks that network entity states survive being written and read back, and that the server
 * engine tracks a pickup from spawn to release. RoundTrip writes through a pooled DataWriter into
 * a pooled ByteBuffer and copies the written bytes into a second buffer. It then reads them with a
 * DataReader and requires every byte to be consumed. OwnedCharacter builds one fully set character
 * state that the full and delta tests share, and AssertSameCharacter compares it field by field.
 * The last test drives a NorviRioCore over a ServerRoom through spawn, lookup, ticking and
 * despawn.
 */
using System;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Utils;
using NorviRio.Core;
using NorviRio.Data;
using Xunit;

namespace Game.Tests
{
    public class NeonTests
    {
        /// <summary>
        /// The write and read callbacks only see the writer and reader, so one helper serves every
        /// state type. Passing buffer.Length limits the copy to the bytes actually written.
        /// </summary>
        private static T RoundTrip<T>(Action<IDataWriter> write, Func<DataReader, T> read)
        {
            using (ByteBuffer buffer = ByteBuffer.Get())
            {
                using (DataWriter writer = DataWriter.Get(buffer))
                {
                    write(writer);
                    // Flushing inside the writer's using makes the buffer hold everything written
                    // before its bytes are copied below.
                    writer.Flush();
                }
                using (ByteBuffer copy = ByteBuffer.Get(buffer.InternalBuffer, buffer.Length))
                using (DataReader reader = DataReader.Get(copy))
                {
                    T result = read(reader);
                    // Everything written was read, and no more
                    Assert.Equal(0, reader.BytesRemaining);
                    return result;
                }
            }
        }

        /// <summary>
        /// Every field but IsGibbed, IsWeaponFiring and WasSliding is set to a non-default value,
        /// so a field dropped by the writer or reader shows up as a mismatch.
        /// </summary>
        private static CharacterEntityNetState OwnedCharacter()
        {
            var s = new CharacterEntityNetState
            {
                PosX = 12.5f, PosY = -3.25f, Angle = 90f,
                OwnerID = 301, IsOwner = true, LastProcessedInputSequence = 65530,
                VisualID = 7, Health = 87, Shield = 40, PrimaryWeaponID = 1200, SecondaryWeaponID = 3,
                SelectedWeapon = true, IsWeaponOverheated = true, ShotSequence = 255, IsStunned = true,
                Jetpacking = true, IsInvisible = true, IsJetpackDeath = true,
                VelX = -7.5f, VelY = 0.25f,
                RespawnTime = 1234.5678, StunRemoveTime = 0.125, SuperspeedEndTime = 99999.75,
                PrimaryAmmo = 300, SecondaryAmmo = 0, Fuel = 0.75f,
                CorrectionPosX = 1.5f, CorrectionPosY = -2.25f, CorrectionVelX = 0.5f, CorrectionVelY = -0.125f,
                WasTouchingJumper = true,
            };
            return s;
        }

        /// <summary>
        /// Compares with exact equality, including the three fields OwnedCharacter leaves at their
        /// defaults, so defaults must round-trip too.
        /// </summary>
        private static void AssertSameCharacter(CharacterEntityNetState a, CharacterEntityNetState b)
        {
            Assert.Equal(a.PosX, b.PosX);
            Assert.Equal(a.PosY, b.PosY);
            Assert.Equal(a.Angle, b.Angle);
            Assert.Equal(a.OwnerID, b.OwnerID);
            Assert.Equal(a.IsOwner, b.IsOwner);
            Assert.Equal(a.LastProcessedInputSequence, b.LastProcessedInputSequence);
            Assert.Equal(a.VisualID, b.VisualID);
            Assert.Equal(a.Health, b.Health);
            Assert.Equal(a.IsGibbed, b.IsGibbed);
            Assert.Equal(a.Shield, b.Shield);
            Assert.Equal(a.PrimaryWeaponID, b.PrimaryWeaponID);
            Assert.Equal(a.SecondaryWeaponID, b.SecondaryWeaponID);
            Assert.Equal(a.SelectedWeapon, b.SelectedWeapon);
            Assert.Equal(a.IsWeaponFiring, b.IsWeaponFiring);
            Assert.Equal(a.IsWeaponOverheated, b.IsWeaponOverheated);
            Assert.Equal(a.ShotSequence, b.ShotSequence);
            Assert.Equal(a.IsStunned, b.IsStunned);
            Assert.Equal(a.Jetpacking, b.Jetpacking);
            Assert.Equal(a.IsInvisible, b.IsInvisible);
            Assert.Equal(a.IsJetpackDeath, b.IsJetpackDeath);
            Assert.Equal(a.VelX, b.VelX);
            Assert.Equal(a.VelY, b.VelY);
            Assert.Equal(a.RespawnTime, b.RespawnTime);
            Assert.Equal(a.StunRemoveTime, b.StunRemoveTime);
            Assert.Equal(a.SuperspeedEndTime, b.SuperspeedEndTime);
            Assert.Equal(a.PrimaryAmmo, b.PrimaryAmmo);
            Assert.Equal(a.SecondaryAmmo, b.SecondaryAmmo);
            Assert.Equal(a.Fuel, b.Fuel);
            Assert.Equal(a.CorrectionPosX, b.CorrectionPosX);
            Assert.Equal(a.CorrectionPosY, b.CorrectionPosY);
            Assert.Equal(a.CorrectionVelX, b.CorrectionVelX);
            Assert.Equal(a.CorrectionVelY, b.CorrectionVelY);
            Assert.Equal(a.WasSliding, b.WasSliding);
            Assert.Equal(a.WasTouchingJumper, b.WasTouchingJumper);
        }

        [Fact]
        public void CharacterStateWrittenAndReadBackKeepsItsValues()
        {
            CharacterEntityNetState sent = OwnedCharacter();

            CharacterEntityNetState received = RoundTrip(w => sent.Serialize(w), r =>
            {
                var s = new CharacterEntityNetState();
                s.Deserialize(r);
                return s;
            });

            AssertSameCharacter(sent, received);
            // Checked to two decimal places, on top of the exact check in AssertSameCharacter.
            Assert.Equal(12.5f, received.PosX, 2);
            Assert.Equal(87, received.Health);
            Assert.Equal(1234.5678, received.RespawnTime);
        }

        [Fact]
        public void CharacterDeltaAgainstTheLastStateRebuildsTheNewState()
        {
            CharacterEntityNetState baseline = OwnedCharacter();
            // Cloning keeps baseline unchanged, so next differs from it in exactly the seven
            // fields set below.
            CharacterEntityNetState next = (CharacterEntityNetState)baseline.Clone();
            next.PosX = 13f;
            next.Health = 20;
            next.ShotSequence = 0;
            next.IsStunned = false;
            next.RespawnTime = 1300.0;
            next.Fuel = 0.5f;
            next.LastProcessedInputSequence = 2;

            // The receiver decodes against its own copy of the baseline, as a separate client
            // would, not against the sender's object.
            CharacterEntityNetState receiverBaseline = (CharacterEntityNetState)baseline.Clone();
            // Because RoundTrip demands zero bytes remaining, the writer and reader must agree on
            // how the changed and unchanged fields are encoded.
            CharacterEntityNetState received = RoundTrip(w => next.DeltaSerialize(baseline, w), r =>
            {
                var s = new CharacterEntityNetState();
                s.DeltaDeserialize(receiverBaseline, r);
                return s;
            });

            // Covers both the seven changed fields and all the fields that came only from the
            // receiver's baseline.
            AssertSameCharacter(next, received);
            Assert.Equal(20, received.Health);
            Assert.Equal(2, received.LastProcessedInputSequence);
        }

        [Fact]
        public void GameModeStateWrittenAndReadBackKeepsItsValues()
        {
            // Negative IDs and scores and a MapID of 70000 check that signs and larger magnitudes
            // survive the encoding.
            var sent = new GameModeNetState
            {
                CustomGameHostUserID = -2, GameModeID = 4, GamePhase = 13, GameTime = 421.0625,
                MapID = 70000, IsTeamBased = true, Team1Score = -5, Team2Score = 1500,
            };

            GameModeNetState received = RoundTrip(w => sent.Serialize(w), r =>
            {
                var s = new GameModeNetState();
                s.Deserialize(r);
                return s;
            });

            Assert.Equal(-2, received.CustomGameHostUserID);
            Assert.Equal(4, received.GameModeID);
            // Compared against an unsigned 13 to match the type of GamePhase.
            Assert.Equal(13u, received.GamePhase);
            Assert.Equal(421.0625, received.GameTime);
            Assert.Equal(70000, received.MapID);
            Assert.True(received.IsTeamBased);
            Assert.Equal(-5, received.Team1Score);
            Assert.Equal(1500, received.Team2Score);
        }
    
        [Fact]
        public void PickupInServerEngineIsFoundByIdTickedAndReleasedWhenItDespawns()
        {
            var room = new ServerRoom();
            room.Initialize(null, 30, null);
            var game = new NorviRioCore(null, null, room, null, null);

            // Instantiate creates the entity and Spawn registers it, giving it a non-zero network
            // ID.
            HealthPickup pickup = game.Instantiate(new HealthPickup { Name = "HealthPickup" });
            game.Spawn(pickup);
            NetworkEntityID id = pickup.NetworkID;
            // The reference is kept to show that it resolves while the pickup lives and returns
            // null after release.
            var reference = new GameEntityReference<HealthPickup>(pickup);

            Assert.NotEqual(0u, id.Value);
            Assert.Same(pickup, game.Engine.FindByID(id));
            // The typed lookup returns the same instance as the untyped one.
            Assert.Same(pickup, game.Engine.FindByID<HealthPickup>(id));

            // A dropped pickup falls while the engine ticks it
            pickup.Position = new Vector2D(5f, 10f);
            // Waking the pickup makes the ticks move it.
            pickup.Sleeping = false;
            pickup.DespawnTime = 0.25;
            const float dt = 1f / 30f;
            game.Tick(dt);
            game.Tick(dt);
            // After two ticks of 1/30 s each, the pickup has moved down while X stays at 5.
            Assert.True(pickup.Position.Y < 10f);
            Assert.Equal(5f, pickup.Position.X);
            Assert.Same(pickup, reference.Get());

            // Past its despawn time the server despawns it and the engine releases it to its pool
            for (int i = 0; i < 10; ++i)
                game.Tick(dt);

            Assert.Null(game.Engine.FindByID(id));
            Assert.DoesNotContain(pickup, game.Engine.Entities);
            // Release clears the network ID back to 0.
            Assert.Equal(0u, pickup.NetworkID.Value);
            Assert.Null(reference.Get());
            // The next Get from the pool hands back this very object, so it was returned and not
            // just dropped.
            Assert.Same(pickup, ObjectPool<HealthPickup>.Get());
        }
    }
}
