/*
 * Exercises per-kind enemy behaviour on the EnemyArena stage: chase ranges, near attacks, patrol
 * turns, shot timers and patterns, bullet hits, contact damage with its statuses, the statuses
 * themselves, killing by the player's drops, and Medicine pickups. Each test boots a GameHarness,
 * opens the arena, places enemies in pixels through Spawn or by setting Body.Position divided by
 * ss.Scale, then steps 1/60 s frames and reads positions back through Px. Timings are in frames,
 * so 60 steps are one second. Player HP is often raised to 1000 so repeated hits cannot end the
 * stage mid-test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using sollavex.Millefoglie;
using Xunit;
using static Poison.Tests.EnemyArena;

namespace Poison.Tests
{
    public class EnemyTests
    {
        [Fact]
        public void Chasers_MoveTowardThePlayerOnlyWithinTheirRange()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var player = Px(ss.Player);
            // Each kind is placed just inside and then just outside its range, 12 px either way.
            foreach (var (name, range) in new[] { ("Tako", 700f), ("Snail", 200f), ("Duckbill", 200f), ("Jellyfish", 100f) })
            {
                foreach (var margin in new[] { -12f, 12f })
                {
                    // Spawned at x 0 so it stands on the floor at its own height; only its x is
                    // changed afterwards.
                    var e = Spawn<Enemy>(ss, name, 0);
                    var dy = Px(e).Y - player.Y;
                    // Puts it to the right of the player at straight-line distance range + margin;
                    // for example with range 200, margin −12 and dy 20, √(188² − 20²) = √34944 ≈
                    // 186.9 px.
                    var x = player.X + MathF.Sqrt(MathF.Pow(range + margin, 2) - dy * dy);
                    e.Body.Position = new Vector2(x, Px(e).Y) / ss.Scale;
                    h.Step(10);
                    // Positive means it moved left, toward the player.
                    var moved = x - Px(e).X;
                    // Inside its range it must close in by more than 1 px in 10 frames; outside it
                    // must stay within 0.2 px.
                    if (margin < 0) Assert.True(moved > 1, $"{name} moved {moved} inside its range");
                    else Assert.True(Math.Abs(moved) < 0.2f, $"{name} moved {moved} outside its range");
                    // Removed so the next kind and margin start alone.
                    ss.RemoveEntity(e);
                }
            }
        }

        [Fact]
        public void NearAttack_TakoAndScorpionAttackWithinTheirRange()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var player = Px(ss.Player);
            var tako = Spawn<AnimatedEnemy>(ss, "Tako", player.X + 420);
            h.Step();
            // At 420 px the Tako does not yet attack.
            Assert.Equal("Idle", tako.State);
            // The Tako chases and starts its attack on reaching 350 px.
            for (int i = 0; i < 120 && tako.State == "Idle"; i++) h.Step();
            // Its attack starts between 330 and 350 px, so it chased from 420 until within 350.
            Assert.Equal("Attack_1", tako.State);
            Assert.InRange(Vector2.Distance(Px(tako), Px(ss.Player)), 330, 350);
            ss.RemoveEntity(tako);

            // The Scorpion patrols toward the player, then stops to attack within 200 px.
            var scorpion = Spawn<AnimatedEnemy>(ss, "Scorpion", player.X + 330);
            h.Step(10);
            Assert.Equal("Run", scorpion.State);
            for (int i = 0; i < 120 && scorpion.State == "Run"; i++) h.Step();
            Assert.Equal("Attack1", scorpion.State);
            Assert.InRange(Vector2.Distance(Px(scorpion), Px(ss.Player)), 150, 200);
            // No more patrol force while attacking: it slows down.
            var speed = -scorpion.Body.LinearVelocity.X;
            // Speed is taken as −X because it moves left toward the player; it must still be
            // moving when the attack starts.
            Assert.True(speed > 1);
            h.Step(20);
            Assert.Equal("Attack1", scorpion.State);
            // After 20 attacking frames its speed is at most half of what it was.
            Assert.InRange(-scorpion.Body.LinearVelocity.X, 0, speed / 2);
        }

        [Fact]
        public void Patrol_ScorpionAndSeaSerpentTurnAtTheWallAndAtTheLedge()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            // Each walker is put on a different raised platform, above its top at y 400.
            var walkers = new[] { Spawn<AnimatedEnemy>(ss, "Scorpion", 22600, 400 - 38), Spawn<AnimatedEnemy>(ss, "SeaSerpent", 23400, 400 - 45) };
            var turns = walkers.Select(_ => new List<float>()).ToArray();
            // Runs up to 600 frames (10 s) or until both have turned twice.
            for (int i = 0; i < 600 && turns.Any(t => t.Count < 2); i++)
            {
                var before = walkers.Select(w => w.HorizontalFlip).ToArray();
                h.Step();
                for (int k = 0; k < 2; k++)
                {
                    // Y staying in 300..400 means neither falls off its platform.
                    Assert.InRange(Px(walkers[k]).Y, 300, 400);
                    // A turn is a change of HorizontalFlip, logged at the walker's x.
                    if (walkers[k].HorizontalFlip != before[k]) turns[k].Add(Px(walkers[k]).X);
                }
            }
            // Each walks left first, turns at the wall (the platform's left end), then at the ledge.
            for (int k = 0; k < 2; k++)
            {
                // The platform's left end, where its wall stands; its ledge is 400 px further
                // right.
                var left = k == 0 ? 22400 : 23200;
                var half = walkers[k].Info.Size.X / 2;
                Assert.Equal(2, turns[k].Count);
                // The first turn is when the body's side reaches the wall: its centre within
                // −5..+15 px of left plus half its width.
                Assert.InRange(turns[k][0], left + half - 5, left + half + 15);
                // The second is at the ledge, with the centre no more than 25 px past right end
                // minus half its width.
                Assert.InRange(turns[k][1], left + 400 - half, left + 400 - half + 25);
                Assert.Equal("Run", walkers[k].State);
            }
        }

        [Fact]
        public void Shooters_RingsAndAimedShotsOnTheirTimers_NestStaysFixed()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var player = (Player)ss.Player;
            // Enough HP that the many aimed shots over seven seconds cannot end the stage.
            player.HP = 1000;
            var caterpillar = Spawn<Enemy>(ss, "Caterpillar", PlayerX + 400);
            var snake = Spawn<Enemy>(ss, "Snake", PlayerX + 700);
            var hexaCrown = Spawn<Enemy>(ss, "HexaCrown", PlayerX + 1000);
            // The nest is spawned in the air at y 300.
            var nest = Spawn<Enemy>(ss, "WaspNest", PlayerX + 200, 300);
            var shooters = new[] { caterpillar, snake, hexaCrown, nest };
            // Drops lists every live drop each frame; seen.Add passes each drop only the first
            // time, which is when its frame and the player-relative aim are logged.
            var seen = new HashSet<EnemyDrop>();
            var shots = new List<(Enemy Owner, int Frame, EnemyDrop Drop, Vector2 Aim)>();
            // 425 frames: just over seven seconds, enough for the Caterpillar's second ring.
            for (int frame = 1; frame <= 7 * 60 + 5; frame++)
            {
                h.Step();
                foreach (var e in shooters)
                    foreach (var d in Drops(ss, e).Where(seen.Add))
                        shots.Add((e, frame, d, Px(player) - Px(e)));
                // A shot plays the attack clip once, then Idle comes back.
                if (frame == 2 || frame == 45)
                    Assert.All(new[] { snake, hexaCrown }, e => Assert.Equal(frame == 2 ? "Attack2" : "Idle", ((AnimatedEnemy)e).State));
            }
            // Every drop is checked to fly at length 2 in body units, to three decimals.
            string Key(EnemyDrop d) => ((AtlasSprite)d.Geometry).Key;
            // Bursts come on the first update and then every period, all at 200 px/s.
            Assert.All(shots, s => Assert.Equal(2f, s.Drop.Body.LinearVelocity.Length(), 3));
            // Groups by owner, sprite key (the nest's drops all go under "Wasp") and a ten-frame
            // bucket, so a burst whose drops appear over neighbouring frames stays one group;
            // bucket 0 is frames 1..9, 30 is 300..309, 42 is 420..429.
            var bursts = shots.GroupBy(s => (s.Owner, Key: s.Owner == nest ? "Wasp" : Key(s.Drop), s.Frame / 10))
                .ToDictionary(g => g.Key, g => g.Select(s => Degrees(s.Drop.Body.LinearVelocity)).OrderBy(a => a).ToArray());
            var ring8 = Enumerable.Range(0, 8).Select(i => i * 45).ToArray();
            var ring12 = Enumerable.Range(0, 12).Select(i => i * 30).ToArray();
            // The Caterpillar rings eight drops at 45° steps in buckets 0 and 42.
            Assert.Equal(ring8, bursts[(caterpillar, "N_Rice_75_10", 0)]);
            Assert.Equal(ring8, bursts[(caterpillar, "N_Rice_75_10", 42)]);
            // The Snake fires one aimed shot in buckets 0 and 30.
            Assert.Single(bursts[(snake, "N_Rice_75_0", 0)]);
            Assert.Single(bursts[(snake, "N_Rice_75_0", 30)]);
            // The HexaCrown fires one aimed shot in bucket 0 and rings of twelve in buckets 0 and
            // 30.
            Assert.Single(bursts[(hexaCrown, "N_Rice_75_0", 0)]);
            Assert.Equal(ring12, bursts[(hexaCrown, "N_Rice_75_3", 0)]);
            Assert.Equal(ring12, bursts[(hexaCrown, "N_Rice_75_3", 30)]);
            Assert.Single(bursts[(nest, "Wasp", 0)]);
            Assert.Single(bursts[(nest, "Wasp", 30)]);
            // Nine groups in all means no other burst fired within 425 frames. Aimed drops are
            // then checked to point within about 2.6° of the logged aim, a cosine above 0.999.
            Assert.Equal(9, bursts.Count);
            // Aimed shots and wasps fly at the player as it stood when they were fired.
            Assert.All(shots.Where(s => s.Owner == snake || s.Owner == nest || Key(s.Drop) == "N_Rice_75_0" && s.Owner == hexaCrown),
                s => Assert.True(Vector2.Dot(Vector2.Normalize(s.Drop.Body.LinearVelocity), Vector2.Normalize(s.Aim)) > 0.999f));
            // Wasp sprites are drawn at scale 3.
            Assert.All(shots.Where(s => s.Owner == nest), s => Assert.Equal(new Vector2(3), ((Sprite)s.Drop.Geometry).Scale));
            // The nest is still exactly where it was spawned in the air, so it does not fall.
            Assert.Equal(new Vector2(PlayerX + 200, 300), Px(nest));
        }

        [Fact]
        public void Bullets_PassEnemies_HitThePlayerForOne_VanishOnThePlayerOrTerrain()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var player = (Player)ss.Player;
            player.HP = 1000;
            // The Fugu sits between the player and the Snake, so the Snake's shot must pass
            // through it.
            var fugu = Spawn<Enemy>(ss, "Fugu", PlayerX + 130);
            var snake = Spawn<Enemy>(ss, "Snake", PlayerX + 260);
            var caterpillar = Spawn<Enemy>(ss, "Caterpillar", PlayerX + 1200);
            h.Step(2);
            // After two frames the Snake has one shot out and the Caterpillar a full ring of
            // eight.
            var shot = Assert.Single(Drops(ss, snake));
            var ring = Drops(ss, caterpillar);
            Assert.Equal(8, ring.Count);
            // With 90° pointing down, the 45°, 90° and 135° drops reach the floor within five more
            // frames and vanish; the other five fly on.
            h.Step(5);
            // The three aimed at the floor are gone, the others fly on.
            Assert.Equal(new[] { 0, 180, 225, 270, 315 }, Drops(ss, caterpillar).Select(d => Degrees(d.Body.LinearVelocity)).OrderBy(a => a));
            // Steps until the Snake's shot leaves the stage, up to 120 frames.
            for (int i = 0; i < 120 && ss.Entities.Contains(shot); i++) h.Step();
            Assert.DoesNotContain(shot, ss.Entities);
            // The shot took exactly one point off the player.
            Assert.Equal(999, player.HP);
            Assert.Equal(2, fugu.HP);
        }

        /// <summary>
        /// Arguments: contact damage, then freeze, poison, inversion and flash lengths in seconds,
        /// zero for a status the kind does not start.
        /// </summary>
        [Theory]
        [InlineData("GeographyCone", 100, 0, 0, 0, 0)]
        [InlineData("Caterpillar", 2, 0, 0, 0, 0)]
        [InlineData("Duckbill", 2, 0, 0, 0, 0)]
        [InlineData("Jellyfish", 3, 3, 0, 0, 0)]
        [InlineData("Snail", 1, 0, 2, 0, 0)]
        [InlineData("Nettle", 1, 1, 0, 0, 0)]
        [InlineData("Belladonna", 1, 0, 0, 0, 2)]
        [InlineData("Slime", 1, 0, 2, 0, 0)]
        [InlineData("Poison", 1, 0, 0, 2, 0)]
        [InlineData("Tako", 1, 0, 0, 0, 0)]
        [InlineData("Fugu", 1, 0, 0, 0, 0)]
        [InlineData("Cowbane", 1, 0, 0, 0, 0)]
        [InlineData("HexaCrown", 1, 0, 0, 0, 0)]
        [InlineData("SeaSerpent", 1, 0, 0, 0, 0)]
        [InlineData("Scorpion", 1, 0, 0, 0, 0)]
        [InlineData("Snake", 1, 0, 0, 0, 0)]
        [InlineData("WaspNest", 1, 0, 0, 0, 0)]
        [InlineData("Gangaze", 1, 0, 0, 0, 0)]
        [InlineData("Wasp", 1, 0, 0, 0, 0)]
        public void Contact_HurtsByKind_KnocksBack_StartsItsStatus(string name, int damage, float freeze, float poison, float inverted, float flash)
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var player = (Player)ss.Player;
            player.HP = 1000;
            // The player walks into it from 15 px away.
            var e = Spawn<Enemy>(ss, name, 0);
            // Puts its left edge at PlayerX + 55, which by the comment above leaves 15 px ahead of
            // the player.
            e.Body.Position = new Vector2(PlayerX + 40 + 15 + e.Info.Size.X / 2, Floor - e.Info.Size.Y / 2) / ss.Scale;
            h.Stick(1);
            // Walks right for up to 60 frames until the first HP loss.
            for (int i = 0; i < 60 && player.HP == 1000; i++) h.Step();
            // The HP check then subtracts the kind's damage plus poison's first point: Snail's row
            // gives 1000 − 1 − 1 = 998.
            h.Stick(0);
            // Poison takes its first point at once.
            Assert.Equal(1000 - damage - (poison > 0 ? 1 : 0), player.HP);
            // Knockback sends the player left and up, since y grows downward.
            Assert.True(player.Body.LinearVelocity.X < -1 && player.Body.LinearVelocity.Y < 0);
            var a = ss.Abnormality;
            // A started status has at most 0.05 s (three frames) used since the hit; one not
            // started reads zero or less.
            foreach (var (rest, length) in new[] { (a.FreezeRestTime, freeze), (a.PoisonRestTime, poison), (a.InvertedRestTime, inverted), (a.FlashRestTime, flash) })
                if (length > 0) Assert.InRange(rest, length - 0.05f, length); else Assert.True(rest <= 0);
        }

        [Fact]
        public void Statuses_FreezeStopsAllInput_InversionSwapsLeftAndRight()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var a = ss.Abnormality;
            var v = ss.Player.Body;
            // Change of horizontal speed over some frames.
            float Push(int frames) { var v0 = v.LinearVelocity.X; h.Step(frames); return v.LinearVelocity.X - v0; }
            // Frozen for one second while the stick is held right and A tapped: 22 frames in all.
            a.StartFreeze(1);
            h.Stick(1);
            h.Step(20);
            h.Tap(GameHarness.A);
            Assert.True(v.LinearVelocity.Length() < 0.01f);
            // The freeze icon is fully opaque while frozen.
            Assert.Equal(255, ss.IconFreeze.Color.A);
            // 62 frames have passed, so the freeze is over and the held stick moves the player
            // right again.
            h.Step(40);
            Assert.Equal(0, ss.IconFreeze.Color.A);
            Assert.True(Push(30) > 1);

            // Inverted for 1.5 s, 90 frames: stick right now pushes left.
            a.StartInverted(1.5f);
            Assert.True(Push(30) < -1);
            Assert.Equal(255, ss.IconInverted.Color.A);
            h.Stick(-1);
            // Stick left pushes right.
            Assert.True(Push(30) > 1);
            // 30 + 30 + 35 = 95 frames exceeds 90, so the inversion has ended and stick left
            // pushes left again.
            h.Step(35);
            Assert.Equal(0, ss.IconInverted.Color.A);
            Assert.True(Push(30) < -1);
            // A rest time of zero, as the medicine leaves it, is no inversion.
            v.LinearVelocity = Vector2.Zero;
            // Reset leaves the inversion's rest time at zero, and one frame of stick left must
            // already push left.
            a.Reset();
            Assert.True(Push(1) < 0);
            h.Stick(0);
        }

        [Fact]
        public void Statuses_PoisonTakesOnePointEachWholeSecond_FlashFadesInAndOut()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var player = (Player)ss.Player;
            var screen = FlashScreen(ss);
            // Both last two seconds, 120 frames.
            ss.Abnormality.StartPoison(2);
            ss.Abnormality.StartFlash(2);
            var hp = new List<int>();
            var alpha = new List<int>();
            for (int i = 0; i < 150; i++)
            {
                h.Step();
                hp.Add(player.HP);
                alpha.Add(screen.Color.A);
                // Checked at frames 0, 25, 50, 75, 100 and 125: the poison icon shows through 100
                // and is gone by 125, after the 120 frames.
                if (i % 25 == 0) Assert.Equal(i < 119 ? 255 : 0, ss.IconPoison.Color.A);
            }
            // The first point goes at once, the second as one whole second has passed, no more.
            Assert.Equal(new[] { 9, 9, 8, 8 }, new[] { hp[0], hp[55], hp[65], hp[149] });
            // Alpha rises and falls symmetrically: frames 29 and 89, 30 either side of 59, read
            // the same 70..80, and by 149 it is back near zero.
            Assert.InRange(alpha[29], 70, 80);
            Assert.InRange(alpha[58], 140, 150);
            Assert.InRange(alpha[89], 70, 80);
            Assert.InRange(alpha[149], 0, 2);
        }

        [Fact]
        public void Kill_ByThePlayersDrops_ScoresThenWastedFadeAndRemoval()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            // The Fugu stands 300 px ahead, within reach of the player's drops.
            var fugu = Spawn<AnimatedEnemy>(ss, "Fugu", PlayerX + 300);
            // A wall behind it keeps the knockback from carrying it out of reach.
            Block(ss, PlayerX + 350, 400, 50, 220);
            var scores = new List<int>();
            // Presses Y for one frame every 45 frames until the Fugu is dead, up to 400 frames.
            for (int i = 0; i < 400 && !fugu.Dead; i++)
            {
                var hp = fugu.HP;
                if (i % 45 == 0) h.Pad.State.Buttons[GameHarness.Y] = true;
                h.Step();
                h.Pad.State.Buttons[GameHarness.Y] = false;
                // The score is logged on each frame its HP changes.
                if (fugu.HP != hp) scores.Add(ss.Score);
            }
            Assert.True(fugu.Dead);
            // Each hit scores the damage score, the last one the killed score as well.
            Assert.Equal(new[] { 10, 2 * 10 + 50 }, scores);
            Assert.Equal("Wasted", fugu.State);
            // A drop that hits it while it fades scores the damage score alone.
            fugu.AddDamage(1, ss.Player.Body);
            // A further hit on the fading Fugu adds one more damage score: 80.
            Assert.Equal(3 * 10 + 50, ss.Score);
            // The Wasted clip plays (40 draws), then the sprite fades by 5 a draw and goes.
            h.Step(35);
            // Each Step draws once, so after 35 frames the 40-draw Wasted clip is still playing at
            // full opacity.
            Assert.Equal(255, fugu.Fade);
            // At 65 frames it is fading; 40 draws of clip plus 51 of fading at 5 a draw come to
            // 91, so it is gone by 100.
            h.Step(30);
            Assert.InRange(fugu.Fade, 1, 254);
            // The fade is applied to the alpha of the animation's last sprite.
            Assert.Equal(fugu.Fade, fugu.Animation.Sprites.Last().Color.A);
            h.Step(35);
            Assert.True(fugu.IsRemoved);
            Assert.DoesNotContain(fugu, ss.Entities);
        }

        [Fact]
        public void Medicine_TouchedByThePlayer_VanishesRestoresHPAndEndsEveryStatus()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var player = (Player)ss.Player;
            var a = ss.Abnormality;
            // Low HP and all four statuses running, so the medicine's effect on each can be seen.
            player.HP = 3;
            a.StartFreeze(3); a.StartPoison(3); a.StartInverted(3); a.StartFlash(3);
            // Dropped onto the frozen player's head.
            var medicine = Spawn<Medicine>(ss, "Medicine", PlayerX, 400);
            // The medicine starts at y 400, above the player standing at y 560, and falls onto it.
            h.Step();
            // Its sprite is centred on its body.
            Assert.Equal(Px(medicine), medicine.Geometry.Position);
            // The sprite's centre point is (20, 24), which places it centred on the body.
            Assert.Equal(new Vector2(20, 24), medicine.Geometry.Center);
            // Steps until the medicine is gone, up to 60 frames.
            for (int i = 0; i < 60 && ss.Entities.Contains(medicine); i++) h.Step();
            Assert.DoesNotContain(medicine, ss.Entities);
            Assert.Equal(player.Info.MaxHP, player.HP);
            Assert.All(new[] { a.FreezeRestTime, a.PoisonRestTime, a.InvertedRestTime, a.FlashRestTime }, t => Assert.True(t <= 0));
            // The flash screen is cleared at once.
            Assert.Equal(0, FlashScreen(ss).Color.A);
            h.Step(70);
            // 70 more frames take no point off for poison, and no status icon shows, as the alphas
            // cannot be negative.
            Assert.Equal(player.Info.MaxHP, player.HP);
            Assert.Equal(0, ss.IconFreeze.Color.A + ss.IconPoison.Color.A + ss.IconInverted.Color.A);
        }

        [Fact]
        public void Medicine_TouchedByThePlayersBodyAndFootInOneStep_IsRemovedOnce()
        {
            using var h = new GameHarness();
            var ss = Open(h);
            var player = (Player)ss.Player;
            var a = ss.Abnormality;
            player.HP = 3;
            // Only poison and inversion are started, so the player can still be moved.
            a.StartPoison(3); a.StartInverted(3);
            // Spawned on the floor 300 px ahead; five frames let it settle.
            var medicine = Spawn<Medicine>(ss, "Medicine", PlayerX + 300);
            h.Step(5);
            // Set down on the medicine (top y 572): the foot (y + 60) and the ellipse's bottom both
            // overlap it at once.
            player.Body.Position = new Vector2(PlayerX + 300, 572 - 50) / ss.Scale;
            // Velocity is cleared so the player lands straight onto the medicine.
            player.Body.LinearVelocity = Vector2.Zero;
            // Step rethrows any exception from the game's Update, so handling both touches in one
            // frame must not throw.
            h.Step(3);
            Assert.DoesNotContain(medicine, ss.Entities);
            Assert.Equal(player.Info.MaxHP, player.HP);
            Assert.All(new[] { a.PoisonRestTime, a.InvertedRestTime }, t => Assert.True(t <= 0));
        }
    }
}
