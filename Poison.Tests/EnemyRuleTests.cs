/*
 * Checks enemy rules that hold across kinds on the EnemyArena stage: the factory's error for an
 * unknown name, the one-time death ring of Belladonna and Cowbane, killed shooters firing nothing
 * before removal, and the death sequence of fading and removal, ending with the boss's removal
 * raising the GameClear overlay and pausing the stage. Each test boots its own GameHarness, opens
 * the arena, spawns through Spawn and advances with Step. Drops are matched to their enemy by
 * Drops, which reads EnemyDrop's private Enemy field.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using static Poison.Tests.EnemyArena;

namespace Poison.Tests
{
    public class EnemyRuleTests
    {
        [Fact]
        public void Factory_UnknownName_ThrowsNotSupported()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            // Spawn calls the factory before AddEntity, so the throw leaves nothing on the stage,
            // and the exception's message is the unknown name itself.
            var e = Assert.Throws<NotSupportedException>(() => Spawn<Enemy>(ss, "Dragon", PlayerX + 300));
            Assert.Equal("Dragon", e.Message);
        }

        [Fact]
        public void DeathBurst_BelladonnaAndCowbaneRingOnceOnTheKillingBlow()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            foreach (var (name, key) in new[] { ("Belladonna", "N_Rice_75_4"), ("Cowbane", "N_Rice_75_0") })
            {
                var e = Spawn<Enemy>(ss, name, PlayerX + 600);
                // Leaving one HP makes the next blow the killing one; the first blow must drop
                // nothing.
                e.AddDamage(e.HP - 1, null);
                h.Step();
                Assert.Empty(Drops(ss, e));
                e.AddDamage(1, null);
                h.Step();
                var ring = Drops(ss, e);
                // Degrees rounds each drop's direction and the list is sorted, so the ring must be
                // exactly 0, 30, …, 330 whatever order the drops were made in.
                Assert.Equal(Enumerable.Range(0, 12).Select(i => i * 30), ring.Select(d => Degrees(d.Body.LinearVelocity)).OrderBy(a => a));
                Assert.All(ring, d => Assert.Equal(key, ((sollavex.Millefoglie.AtlasSprite)d.Geometry).Key));
                // A further blow on the dead enemy sends no second ring.
                e.AddDamage(1, null);
                h.Step();
                // Except removes the first ring, so anything left would be a second burst.
                Assert.Empty(Drops(ss, e).Except(ring));
            }
        }

        [Fact]
        public void DeadShooters_FireNoMore_AndAreRemoved()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            foreach (var name in new[] { "Snake", "HexaCrown" })
            {
                // Killed before its first update, when its first shot is due.
                var e = Spawn<AnimatedEnemy>(ss, name, PlayerX + 600);
                // Damage equal to HP kills it before its first Step.
                e.AddDamage(e.HP, null);
                // 100 frames, about 1.7 s, is room for the whole death sequence; State is passed
                // as the message to show where it stopped.
                h.Step(100);
                Assert.True(e.IsRemoved, e.State);
                Assert.Empty(Drops(ss, e));
            }
        }

        [Fact]
        public void Death_IdleStandsInForWasted_StaticSpriteFadesAtOnce_BossRemovalClearsTheStage()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var nettle = Spawn<AnimatedEnemy>(ss, "Nettle", PlayerX + 400);
            var gangaze = Spawn<Enemy>(ss, "Gangaze", PlayerX + 600);
            h.Step();
            // The Nettle has no Wasted clip, yet its State still reads Wasted once dead.
            Assert.False(nettle.Animation.Contains("Wasted"));
            nettle.AddDamage(nettle.HP, null);
            gangaze.AddDamage(gangaze.HP, null);
            h.Step(35);
            Assert.Equal("Wasted", nettle.State);
            // After 35 frames the Nettle is still fully opaque while the Gangaze is already part
            // faded, with its geometry's alpha following Fade.
            Assert.Equal(255, nettle.Fade);
            Assert.InRange(gangaze.Fade, 60, 90);
            Assert.Equal(gangaze.Fade, gangaze.Geometry.Color.A);
            // At 55 frames the Gangaze is gone; the Nettle takes until 100.
            h.Step(20);
            Assert.True(gangaze.IsRemoved);
            Assert.DoesNotContain(gangaze, ss.Entities);
            h.Step(45);
            Assert.True(nettle.IsRemoved);
            Assert.DoesNotContain(nettle, ss.Entities);
            // Removing ordinary enemies raises no overlay.
            Assert.Null(ss.Overlay);

            ss.Boss.AddDamage(ss.Boss.HP, null);
            // Steps until the overlay appears, up to 120 frames, so the exact frame count of the
            // boss's death does not matter.
            for (int i = 0; i < 120 && ss.Overlay == null; i++) h.Step();
            Assert.True(ss.Boss.IsRemoved);
            Assert.Equal("GameClear", ss.Overlay.Key);
            Assert.True(ss.IsPaused);
        }
    }
}
