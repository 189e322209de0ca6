/*
 * Plays the game through a GameHarness frame by frame and checks stages end to end: loading from
 * the title, stage contents, player movement and attacks, death and the pit, the pause menu, stage
 * clears and the HUD. Each test owns a harness, disposed by using. Enter puts a stage on screen
 * with its fade finished, Push and GameHarness.Tap feed input, and StepUntil advances frames until
 * a condition holds or fails the test. Positions are compared in pixels through Px. The y axis
 * grows downward, so a negative vertical velocity means rising and a larger y means lower on
 * screen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using nkast.Aether.Physics2D.Collision.Shapes;
using nkast.Aether.Physics2D.Dynamics;
using sollavex.Millefoglie;
using Xunit;

namespace Poison.Tests
{
    public class StageTests
    {
        /// <summary>Builds a stage and fades to it, the path Title takes.</summary>
        internal static PoisonSideScroller Enter(GameHarness h, int index, int score = 0)
        {
            var stage = new PoisonSideScroller(h.Game, h.Game.ContentManager, index, score);
            h.Game.ChangeScene(stage);
            h.FinishTransition();
            return stage;
        }

        /// <summary>
        /// Holds the stick for one frame and releases it for one frame, so a menu sees exactly one
        /// move per call.
        /// </summary>
        internal static void Push(GameHarness h, int direction)
        {
            h.Stick(direction); h.Step();
            h.Stick(0); h.Step();
        }

        internal static void StepUntil(GameHarness h, Func<bool> done, int frames = 400)
        {
            // This steps at most frames times and stops early once done holds; the assert then
            // fails the test if the condition was never reached.
            for (int i = 0; i < frames && !done(); i++) h.Step();
            Assert.True(done());
        }

        /// <summary>Pixels, as the stage data and the screen count them.</summary>
        internal static Vector2 Px(Entity e) => e.Body.Position * 100;

        [Fact]
        public void Stage_FromTitle_TerrainPlayerBossHudMusicAndBackdrops()
        {
            using var h = new GameHarness();
            // A texture upload waits for every frame drawn before it, so the stage's art is loaded first.
            new PoisonSideScroller(h.Game, h.Game.ContentManager, 0, 0);
            // Lets the title run 2.1 seconds before the tap that starts the stage.
            h.StepSeconds(2.1f);
            var titleMusic = h.Game.BGMPlayer.Reader;
            h.Tap(GameHarness.B);
            StepUntil(h, () => h.Scene is PoisonSideScroller, 100);
            var stage = (PoisonSideScroller)h.Scene;
            // The title's music is still playing on the frame the scene switches, and the stage's
            // own music starts one frame later.
            Assert.Same(titleMusic, h.Game.BGMPlayer.Reader);
            h.Step();
            Assert.NotSame(titleMusic, h.Game.BGMPlayer.Reader);
            h.FinishTransition();

            var terrains = stage.Entities.OfType<Terrain>().ToList();
            // Every terrain piece must be a static chain body with a texture on its geometry.
            Assert.Equal(6, terrains.Count);
            Assert.All(terrains, t =>
            {
                Assert.Equal(BodyType.Static, t.Body.BodyType);
                Assert.IsType<ChainShape>(t.Body.FixtureList[0].Shape);
                Assert.NotNull(t.Geometry.Texture);
            });
            var player = (Player)stage.Player;
            Assert.True(player.IsStanding);
            // The player spawns at x 200, already standing on the ground.
            Assert.Equal(200, Px(player).X, 0);
            Assert.InRange(Px(player).Y, 555, 560);
            Assert.IsType<Tako>(stage.Boss);
            Assert.Equal("Stage 1 Seaside", stage.StageName);
            Assert.Equal(0, stage.ScoreDelayed);
            // The mask's edge lies at 40 + 490 × 1 = 530 when HP is full; the HUD test checks the
            // same formula at lower HP.
            Assert.Equal(530, stage.HPBarMask.Vertices[0].X);

            // The camera of a frame follows the player as drawn the frame before.
            float camera = player.Geometry.Position.X - 640;
            h.Step();
            var before = stage.Backdrops.Select(b => b.Sprite0.Position.X - camera).ToArray();
            h.Stick(1); h.Step(60); h.Stick(0);
            // moved is how far the next frame's camera will be from the starting camera, after 60
            // frames of running right.
            float moved = player.Geometry.Position.X - 640 - camera;
            h.Step();
            Assert.True(moved > 150);
            camera += moved;
            for (int i = 0; i < stage.Backdrops.Length; i++)
            {
                var b = stage.Backdrops[i];
                float width = b.Sprite0.Texture.Width, x0 = b.Sprite0.Position.X - camera, x1 = b.Sprite1.Position.X - camera;
                // On screen a layer moves by (1 - ratio) of the camera's way, give or take whole tiles.
                float tiles = (x0 - before[i] + (1 - b.Ratio) * moved) / width;
                Assert.Equal(Math.Round(tiles), tiles, 3);
                // The second sprite sits exactly one texture width right of the first, the pair
                // covers the whole 1280-pixel screen, and the second sprite is mirrored.
                Assert.Equal(x0 + width, x1, 2);
                Assert.True(x0 <= 0 && x1 + width >= 1280);
                Assert.True(b.Sprite1.HorizontalFlip);
            }
        }

        [Fact]
        public void Stage_EveryStageLoads_OneBossEach_EveryKindPlaced()
        {
            using var h = new GameHarness();
            // These are every enemy kind the stages are expected to place. A name outside this
            // list makes placed[e.Name]++ throw KeyNotFoundException, which fails the test.
            var kinds = new[] { "Tako", "Snail", "Fugu", "Belladonna", "Caterpillar", "Cowbane", "Duckbill", "HexaCrown", "Nettle", "SeaSerpent",
                "Scorpion", "Snake", "WaspNest", "Gangaze", "Jellyfish", "Wasp", "Slime", "GeographyCone", "Poison", "Medicine" };
            var placed = kinds.ToDictionary(k => k, k => 0);
            var bosses = new[] { typeof(Tako), typeof(SeaSerpent), typeof(HexaCrown) };
            for (int i = 0; i < 3; i++)
            {
                var info = StageInfo.Load(h.Game.ContentManager, "Stage" + i);
                Assert.Single(info.Enemies, e => e.IsBoss);
                // The single boss must be the last enemy listed in the stage data.
                Assert.Equal(info.Enemies.Last().Name, info.Enemies.Single(e => e.IsBoss).Name);
                foreach (var e in info.Enemies) placed[e.Name]++;

                var stage = new PoisonSideScroller(h.Game, h.Game.ContentManager, i, 0);
                Assert.IsType(bosses[i], stage.Boss);
                // Each listed enemy becomes one StandingEntity besides the player, and every
                // entity has both a body and a geometry.
                Assert.Equal(info.Enemies.Length, stage.Entities.Count(e => e is StandingEntity && e != stage.Player));
                Assert.All(stage.Entities, e => { Assert.NotNull(e.Body); Assert.NotNull(e.Geometry); });
            }
            // Across all three stages, each kind must be placed at least once.
            Assert.All(placed, p => Assert.True(p.Value > 0, p.Key));
        }

        [Fact]
        public void Player_SwingsAndThrows_RunsTurnsAndJumpsOntoTheStep()
        {
            using var h = new GameHarness();
            var stage = Enter(h, 0);
            var player = (Player)stage.Player;

            var fugu = stage.Entities.OfType<Fugu>().Single();
            // The fugu is moved 120 px to the player's right, where the swing must reach it; the
            // ten frames that follow let the physics settle first.
            fugu.Body.Position = player.Body.Position + new Vector2(1.2f, 0);
            h.Step(10);
            h.Tap(GameHarness.X);
            h.Step(40);
            Assert.Equal(fugu.Info.MaxHP - 1, fugu.HP);
            int score = stage.Score;
            // The killed score counts only if this one hit finished the fugu.
            Assert.Equal(fugu.Info.DamageScore + (fugu.Dead ? fugu.Info.KilledScore : 0), score);
            h.Tap(GameHarness.Y);
            // Fourteen frames after the tap, the throw has released its drop, moving right.
            h.Step(14);
            var drop = stage.Entities.OfType<Drop>().Single();
            Assert.True(drop.Body.LinearVelocity.X > 0);
            // The drop disappears on hitting the fugu, taking a second HP and adding score.
            StepUntil(h, () => !stage.Entities.Contains(drop), 90);
            Assert.Equal(fugu.Info.MaxHP - 2, fugu.HP);
            Assert.True(stage.Score > score);
            score = stage.Score;
            // Clears the way to the step.
            stage.RemoveEntity(fugu);

            h.Stick(-1); h.Step(10);
            Assert.True(player.Body.LinearVelocity.X < 0);
            // A positive X scale faces left and a negative one faces right.
            Assert.True(player.Geometry.Scale.X > 0);
            h.Stick(0); h.Step(20);
            // Thrown at the left wall, the drop is used up on the terrain.
            h.Tap(GameHarness.Y);
            h.Step(14);
            drop = stage.Entities.OfType<Drop>().Single();
            Assert.True(drop.Body.LinearVelocity.X < 0);
            StepUntil(h, () => !stage.Entities.Contains(drop), 60);
            // A drop spent on terrain adds no score.
            Assert.Equal(score, stage.Score);

            h.Stick(1);
            StepUntil(h, () => Px(player).X > 800);
            Assert.True(player.Geometry.Scale.X < 0);
            h.Tap(GameHarness.A);
            // The jump impulse already shows right after the tap.
            Assert.True(player.Body.LinearVelocity.Y < -5);
            // Eight more frames of running carry the jump over the edge of the step before the
            // stick is released.
            h.Step(8); h.Stick(0);
            StepUntil(h, () => player.IsStanding, 120);
            h.Step(20);
            // On the step (900..1150, top at 500) the body's centre stands 60 px above its top.
            Assert.InRange(Px(player).Y, 435, 441);
        }

        [Fact]
        public void Player_JumpsOnlyWhenStanding()
        {
            using var h = new GameHarness();
            var player = (Player)Enter(h, 0).Player;
            h.Tap(GameHarness.A);
            Assert.True(player.Body.LinearVelocity.Y < -5);
            h.Step(3);
            Assert.False(player.IsStanding);
            float vy = player.Body.LinearVelocity.Y;
            h.Tap(GameHarness.A);
            // A tap in the air adds no impulse, so gravity has only made the velocity larger.
            Assert.True(player.Body.LinearVelocity.Y > vy);
        }

        [Fact]
        public void Player_FlaskHitsOneEnemyOncePerSwing()
        {
            using var h = new GameHarness();
            var stage = Enter(h, 0);
            var player = (Player)stage.Player;
            var fugu = stage.Entities.OfType<Fugu>().Single();
            var slime = stage.Entities.OfType<Slime>().Single();
            // Both in the flask's way: the slime above, met first, and the fugu below.
            fugu.Body.Position = player.Body.Position + new Vector2(1.15f, 0.15f);
            slime.Body.Position = player.Body.Position + new Vector2(1.0f, -0.8f);
            // This is the total HP lost by both enemies, and each swing should add exactly one.
            int Hits() => slime.Info.MaxHP - slime.HP + fugu.Info.MaxHP - fugu.HP;
            h.Tap(GameHarness.X);
            h.Step(40);
            Assert.Equal(1, Hits());
            h.Tap(GameHarness.X);
            h.Step(40);
            Assert.Equal(2, Hits());
        }

        [Fact]
        public void Player_KilledHoldsTheLastWastedFrame_FailureOnceTheBarDrains()
        {
            using var h = new GameHarness();
            var stage = Enter(h, 0);
            var player = (Player)stage.Player;
            // The player's only child geometry is the one whose Rotate shows the death pose.
            var body = player.Geometry.Children.Single();
            float x = player.Body.Position.X;
            // Ten damage empties the full HP of 10 and kills the player.
            player.AddDamage(10, null);
            // Holding right for 45 frames must not move the dead body.
            h.Stick(1); h.Step(45);
            // The clip's last pose lies on its side; looping would have started it over by now.
            Assert.Equal(-MathF.PI / 2, body.Rotate, 3);
            Assert.Equal(x, player.Body.Position.X, 3);
            // No Failure overlay appears yet, because it waits until the delayed HP bar has
            // drained.
            Assert.Null(stage.Overlay);
            h.Step(4);
            Assert.Equal(-MathF.PI / 2, body.Rotate, 3);
            // A later hit does not start the clip again.
            player.AddDamage(1, null);
            h.Step();
            Assert.Equal(-MathF.PI / 2, body.Rotate, 3);
            StepUntil(h, () => stage.Overlay != null, 10);
            Assert.Equal("Failure", stage.Overlay.Key);
        }

        [Fact]
        public void Player_InputLeftFromBeforeAFadeDoesNotAct()
        {
            using var h = new GameHarness();
            new PoisonSideScroller(h.Game, h.Game.ContentManager, 0, 0);
            h.StepSeconds(2.1f);
            // On the keyboard Space both starts and jumps; on the pad A goes down as B, which
            // starts the stage on its release, comes up.
            h.Pad.State.Buttons[GameHarness.B] = true;
            h.Step();
            h.Pad.State.Buttons[GameHarness.B] = false;
            h.Pad.State.Buttons[GameHarness.A] = true;
            h.Step();
            h.Pad.State.Buttons[GameHarness.A] = false;
            StepUntil(h, () => h.Scene is PoisonSideScroller, 100);
            var player = ((PoisonSideScroller)h.Scene).Player;
            float top = float.MaxValue;
            // This tracks the highest point reached, the smallest y, over 70 frames. Staying at
            // 530 or below means the leftover A press caused no jump.
            for (int i = 0; i < 70; i++) { h.Step(); top = Math.Min(top, Px(player).Y); }
            Assert.False(h.Game.Transition.IsTransiting);
            Assert.InRange(top, 530, 560);
            // A fresh press after the fade does jump.
            h.Tap(GameHarness.A);
            Assert.True(player.Body.LinearVelocity.Y < -5);
        }

        [Fact]
        public void FallIntoThePit_FailureOverlayAfterTheBarDrains_SpaceToTitle()
        {
            using var h = new GameHarness();
            var stage = Enter(h, 0);
            var player = (Player)stage.Player;
            // The pit lies between 1500 and 1700.
            player.Body.Position = new Vector2(16, 5.4f);
            StepUntil(h, () => player.HP == 0, 120);
            // The body has fallen more than 60 px past the 720-pixel bottom of the screen.
            Assert.True(Px(player).Y > 720 + 60);
            Assert.Null(stage.Overlay);

            StepUntil(h, () => stage.Overlay != null, 120);
            // The overlay comes only after the delayed HP value has reached zero, and the stage
            // pauses under it.
            Assert.True(stage.PlayerHPDelayed <= 0);
            Assert.Equal("Failure", stage.Overlay.Key);
            Assert.True(stage.IsPaused);
            h.Tap(GameHarness.B);
            // B pressed before the panel has dropped starts no transition; only the press after
            // Dropped returns to Title.
            Assert.False(h.Game.Transition.IsTransiting);
            StepUntil(h, () => stage.Overlay.Dropped, 100);
            h.Tap(GameHarness.B);
            h.FinishTransition();
            Assert.IsType<Title>(h.Scene);
        }

        [Fact]
        public void Pause_ResumeCancelsAndConfirms()
        {
            using var h = new GameHarness();
            new PoisonSideScroller(h.Game, h.Game.ContentManager, 0, 0);
            // Enters stage index 2 carrying 500 points.
            var stage = Enter(h, 2, 500);
            var player = (Player)stage.Player;

            h.Tap(GameHarness.Start);
            var menu = Assert.IsType<PauseOverlay>(stage.Overlay);
            Assert.True(stage.IsPaused);
            var frozen = player.Body.Position;
            var drop = new System.Collections.Generic.List<float>();
            // Records the panel's y each frame until it reports Dropped, for at most 100 frames.
            for (int i = 0; i < 100 && !menu.Dropped; i++) { h.Step(); drop.Add(menu.Position.Y); }
            // The panel comes down to y 206, bounces up to a quarter of its way and settles there.
            Assert.InRange(drop.Take(40).Max(), 200, 212);
            Assert.InRange(drop[47], 50, 60);
            Assert.InRange(drop.Last(), 205, 212);
            Assert.True(menu.Dropped);
            // While paused, the player has not moved during the whole drop.
            Assert.Equal(frozen, player.Body.Position);

            Push(h, 1);
            // In this menu, 0 resumes, 1 asks to start again and 2 asks to go to the title.
            Assert.Equal(1, menu.CurrentPos);
            h.Tap(GameHarness.B);
            // The confirmation opens with the cursor on 1, where B cancels back to the menu at 0.
            Assert.Equal(("Pause_Again", 1), (menu.Key, menu.CurrentPos));
            h.Tap(GameHarness.B);
            Assert.Equal(("Pause", 0), (menu.Key, menu.CurrentPos));
            Push(h, 1); Push(h, 1); Push(h, 1);
            // Three pushes down from 0 stop at 2, so the cursor clamps at the last entry instead
            // of wrapping round to 0.
            Assert.Equal(2, menu.CurrentPos);
            h.Tap(GameHarness.B);
            Assert.Equal(("Pause_Title", 1), (menu.Key, menu.CurrentPos));
            h.Tap(GameHarness.B);
            Assert.Equal(("Pause", 0), (menu.Key, menu.CurrentPos));

            // B on 0 resumes: the same panel first leaves upward, and Overlay is cleared once it
            // is above the screen.
            h.Tap(GameHarness.B);
            Assert.Same(menu, stage.Overlay);
            StepUntil(h, () => stage.Overlay == null, 100);
            Assert.False(stage.IsPaused);
            Assert.True(menu.Position.Y < -390);
            h.Stick(1); h.Step(20); h.Stick(0);
            // After resuming, the stick moves the player again.
            Assert.True(player.Body.Position.X > frozen.X);

            h.Tap(GameHarness.Start);
            menu = (PauseOverlay)stage.Overlay;
            StepUntil(h, () => menu.Dropped, 100);
            // To start again: down, B, up to 0 in the confirmation, then B.
            Push(h, 1);
            h.Tap(GameHarness.B);
            Push(h, -1);
            h.Tap(GameHarness.B);
            Assert.True(h.Game.Transition.IsTransiting);
            h.FinishTransition();
            var restarted = Assert.IsType<PoisonSideScroller>(h.Scene);
            Assert.Equal((0, 0), (restarted.StageIndex, restarted.Score));

            h.Tap(GameHarness.Start);
            menu = (PauseOverlay)restarted.Overlay;
            StepUntil(h, () => menu.Dropped, 100);
            // To go to the title: down twice, B, up, then B.
            Push(h, 1); Push(h, 1);
            h.Tap(GameHarness.B);
            Push(h, -1);
            h.Tap(GameHarness.B);
            h.FinishTransition();
            Assert.IsType<Title>(h.Scene);
        }

        [Fact]
        public void Clear_NextStageCarriesTheScore_LastStageEndsAtTitle()
        {
            using var h = new GameHarness();
            // Stages 1 and 2 are built once beforehand, so their art is already loaded when the
            // clears below reach them.
            new PoisonSideScroller(h.Game, h.Game.ContentManager, 1, 0);
            new PoisonSideScroller(h.Game, h.Game.ContentManager, 2, 0);
            var stage = Enter(h, 0, 40);
            // Damage equal to the boss's current HP kills it outright.
            stage.Boss.AddDamage(stage.Boss.HP, null);
            // The clear overlay arrives some frames after the kill, not at once.
            Assert.Null(stage.Overlay);
            StepUntil(h, () => stage.Overlay != null, 200);
            Assert.True(stage.Boss.IsRemoved);
            Assert.Equal(("GameClear", true), (stage.Overlay.Key, stage.IsPaused));
            StepUntil(h, () => stage.Overlay.Dropped, 100);
            int score = stage.Score;
            // The score is the 40 carried in plus the boss's damage and killed scores, since
            // nothing else was earned.
            Assert.Equal(40 + stage.Boss.Info.DamageScore + stage.Boss.Info.KilledScore, score);
            h.Tap(GameHarness.B);
            h.FinishTransition();
            var next = Assert.IsType<PoisonSideScroller>(h.Scene);
            // The next stage starts with its displayed score already equal to the carried score,
            // with no count-up.
            Assert.Equal((1, score, score), (next.StageIndex, next.Score, next.ScoreDelayed));
            Assert.IsType<SeaSerpent>(next.Boss);

            var last = Enter(h, 2, score);
            last.Boss.AddDamage(last.Boss.HP, null);
            // On the last stage, B on the dropped GameClear panel returns to the title instead of
            // loading a next stage.
            StepUntil(h, () => last.Overlay?.Dropped ?? false, 300);
            Assert.Equal("GameClear", last.Overlay.Key);
            h.Tap(GameHarness.B);
            h.FinishTransition();
            Assert.IsType<Title>(h.Scene);
        }

        [Fact]
        public void Hud_BarFollowsHpWithItsDelay_IconsShowWhileTheirStatusRuns_ScoreCountsUp()
        {
            using var h = new GameHarness();
            var stage = Enter(h, 0);
            var player = (Player)stage.Player;
            Assert.Equal(10, stage.PlayerHPDelayed);

            player.AddDamage(3, null);
            Assert.Equal(7, player.HP);
            h.Step();
            // One frame moves the delayed value 0.2 toward the new HP of 7.
            Assert.Equal(9.8f, stage.PlayerHPDelayed, 3);
            // The bar's edge is at 40 + 490 × 9.8 / 10 = 520.2, and vertices 0 and 3 share that x.
            Assert.Equal(40 + 490 * 0.98f, stage.HPBarMask.Vertices[0].X, 2);
            Assert.Equal(stage.HPBarMask.Vertices[0].X, stage.HPBarMask.Vertices[3].X);
            h.Step(20);
            // Twenty frames later it has caught up to 7, putting the edge at 40 + 343 = 383.
            Assert.Equal(7, stage.PlayerHPDelayed, 3);
            Assert.Equal(40 + 490 * 0.7f, stage.HPBarMask.Vertices[0].X, 2);

            var a = stage.Abnormality;
            a.StartFreeze(0.5f);
            a.StartInverted(1);
            h.Step();
            // An icon's alpha is 255 while its status runs and 0 otherwise.
            Assert.Equal((255, 255, 0), (stage.IconFreeze.Color.A, stage.IconInverted.Color.A, stage.IconPoison.Color.A));
            h.Step(31);
            // After 32 frames, the 0.5-second freeze has ended while the 1-second inversion still
            // runs.
            Assert.Equal((0, 255, 0), (stage.IconFreeze.Color.A, stage.IconInverted.Color.A, stage.IconPoison.Color.A));
            a.StartPoison(1.5f);
            h.Step();
            Assert.Equal(255, stage.IconPoison.Color.A);
            h.Step(90);
            // The 1.5-second poison has ended after 91 frames and cost one HP; the inversion has
            // ended too.
            Assert.Equal((0, 0, 6), (stage.IconPoison.Color.A, stage.IconInverted.Color.A, player.HP));

            stage.Score += 30;
            h.Step(10);
            // ScoreDelayed counts up toward Score: it shows 10 after ten frames and the full 30
            // within forty.
            Assert.Equal(10, stage.ScoreDelayed);
            h.Step(30);
            Assert.Equal(30, stage.ScoreDelayed);
        }
    }
}
