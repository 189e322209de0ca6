/*
 * Player character logic: PlayerInfo adds attack timings and vectors to the JSON stats, and Player
 * turns input into forces, an animation state and two attacks. Update reads input only while no
 * attack runs and the state is not Wasted; otherwise it advances the current attack. OnDraw
 * advances AnimationFrame, which counts draw calls; the animation and every attack timing use half
 * of it. Attack A swings a sensor body hinged to the player by a motorised revolute joint and
 * hurts the first enemy it meets, while Attack B throws a Drop. Enemy contacts cost health and may
 * start a status on the scene's Abnormality, and health falling to zero sets Wasted.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using ButtonState = sollavex.Millefoglie.ButtonState;
using System;

using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Dynamics.Contacts;
using nkast.Aether.Physics2D.Dynamics.Joints;

namespace Poison
{
    class PlayerInfo : StandingEntityInfo
    {
        /// <summary>
        /// Delays and the flask duration are in animation frames, each lasting two AnimationFrame
        /// ticks; the duration is also divided by 30 to give seconds.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dropDelay")]
        public int DropDelay { get; set; }

        /// <summary>
        /// At launch X is mirrored by facing and Y is negated, so a positive Y throws upward.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dropVelocity")]
        [Newtonsoft.Json.JsonConverter(typeof(Vector2Converter))]
        public Vector2 DropVelocity { get; set; }

        /// <summary>
        /// A pixel offset from the body centre, added without mirroring.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dropOffset")]
        [Newtonsoft.Json.JsonConverter(typeof(Vector2Converter))]
        public Vector2 DropOffset { get; set; }

        [Newtonsoft.Json.JsonProperty("flaskDelay")]
        public int FlaskDelay { get; set; }

        [Newtonsoft.Json.JsonProperty("flaskDuration")]
        public int FlaskDuration { get; set; }

        /// <summary>
        /// In degrees; the flask rests at the start angle and the motor sweeps it toward the end
        /// angle.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("flaskAngleStart")]
        public float FlaskAngleStart { get; set; }

        [Newtonsoft.Json.JsonProperty("flaskAngleEnd")]
        public float FlaskAngleEnd { get; set; }
    }

    class Player : StandingEntity
    {
        private SS6Animation Animation;
        /// <summary>
        /// Names the animation to play; Wasted also blocks all control in Update.
        /// </summary>
        private string State { get; set; } = "Idle";

        /// <summary>
        /// Counts draw calls, so animation frame n is reached at AnimationFrame 2n.
        /// </summary>
        private int AnimationFrame;

        /// <summary>
        /// True after moving right and false after moving left; it mirrors the animation, the drop
        /// velocity and the flask angles.
        /// </summary>
        private bool HorizontalFlip { get; set; } = true;
        public int HP { get; set; }

        private string Attack { get; set; }
        private bool AttackLaunched { get; set; }
        /// <summary>
        /// Set when the flask hits an enemy, so one swing damages at most once; it is reset only
        /// when Attack A starts.
        /// </summary>
        private bool AttackNearAffected { get; set; }
        private RevoluteJoint RevoluteJoint { get; set; }
        private Body Flask { get; set; }
        private bool FlaskEnabled { get; set; }

        private TextureAtlas TextureAtlas;

        /// <summary>
        /// Hides the base Info with the typed PlayerInfo; both refer to the object passed to the
        /// constructor.
        /// </summary>
        public new PlayerInfo Info { get; private set; }

        public SoundEffect SEDamage { get; private set; }
        public SoundEffect[] SECall { get; private set; }
        public Random Random { get; private set; }

        public Player(MultiContentManager contentManager, SideScroller sideScroller, PlayerInfo info)
            : base(sideScroller, info)
        {
            Animation = new SS6Animation(contentManager, "Tuna", "Tuna");

            Animation.ZOrder = 0;
            Geometry = Animation.RootSprite;

            TextureAtlas = new TextureAtlas(contentManager, "Tuna");

            Info = info;
            Animation.Scale = info.Scale;

            HP = info.MaxHP;

            SEDamage = contentManager.Load<SoundEffect>(@"SE\Damage");
            // Random.Next(4) in ManageControl picks one of these four.
            SECall = new SoundEffect[4] {
                contentManager.Load<SoundEffect>(@"SE\Call1"),
                contentManager.Load<SoundEffect>(@"SE\Call2"),
                contentManager.Load<SoundEffect>(@"SE\Call3"),
                contentManager.Load<SoundEffect>(@"SE\Call4"),
            };
            Random = new Random();
        }

        public override void OnAdded()
        {
            foreach (var sprite in Animation.Sprites)
            {
                (SideScroller as Scene).GeometryBatchRenderer.AddGeometry(sprite);
            }

            CreateFlaskSensor();

            Body.OnCollision += OnMainFixtureCollide;

            base.OnAdded();
        }

        private void CreateFlaskSensor()
        {
            Flask = new Body()
            {
                BodyType = BodyType.Dynamic,
                IsBullet = true
            };

            // A 25-pixel radius in world units; as a sensor it reports to OnFlaskCollide without
            // pushing anything.
            var sensor = Flask.CreateCircle(25f / SideScroller.Scale, 0.1f);
            sensor.IsSensor = true;
            sensor.Friction = 0;
            sensor.Restitution = 0;

            SideScroller.World.Add(Flask);

            Flask.OnCollision += OnFlaskCollide;

            // The hinge sits 20 pixels above the player's centre and 80 pixels from the flask's
            // centre, so the flask swings on an 80-pixel arm.
            RevoluteJoint = JointFactory.CreateRevoluteJoint(SideScroller.World, Body, Flask, new Vector2(0, -20) / SideScroller.Scale, new Vector2(80, 0) / SideScroller.Scale, false);
            RevoluteJoint.CollideConnected = false;

            RevoluteJoint.MaxMotorTorque = 100;
            RevoluteJoint.MotorEnabled = false;
            RevoluteJoint.LimitEnabled = true;

            // A tiny mass keeps the joint and motor from dragging the player along with the flask.
            Flask.Mass = 0.001f;
        }

        public override void Update(float interval)
        {
            if (State != "Wasted")
            {
                if (Attack == null)
                {
                    // 操作可能
                    ManageControl();
                    // Reapplied on every control frame, so the flask stays pinned at the start
                    // angle for the current facing.
                    SetFlaskInitPos();
                }
                else
                {
                    // 攻撃中
                    ManageAttacking();
                }
            }

            base.Update(interval);
        }

        private void ManageControl()
        {
            var a = (SideScroller as PoisonSideScroller).Abnormality;
            // While frozen no input is read, and State keeps its previous value.
            if (a.FreezeRestTime > 0) return;
            // Input is not polled during a fade, so its last state would act again on every frame.
            if ((SideScroller.Game as PoisonGame).Transition.IsTransiting) return;

            var runForce = Info.RunForce;
            var jumpPulse = Info.JumpPulse;

            var state = "Idle";

            var game = SideScroller.Game as PoisonGame;

            // 左を押したとき
            if (game.InputManager.GetState(Keys.A, JoystickAxis.Horizontal, -1) == ButtonState.Hold)
            {
                // Inversion counts as active while its rest time is above zero; zero or less
                // gives normal controls.
                if (a.InvertedRestTime <= 0)
                {
                    state = MoveLeft(runForce);
                }
                else
                {
                    state = MoveRight(runForce);
                }
            }

            // スペースを押したとき
            if (game.InputManager.GetState(Keys.Space, JoystickButton.A) == ButtonState.Push)
            {
                if (IsStanding)
                {
                    Body.ApplyLinearImpulse(new Vector2(0, -jumpPulse));
                }
            }

            // 右を押したとき
            if (game.InputManager.GetState(Keys.D, JoystickAxis.Horizontal, 1) == ButtonState.Hold)
            {
                // Right is tested after left, so holding both applies opposing forces and leaves
                // the state as Run facing right.
                if (a.InvertedRestTime <= 0)
                {
                    state = MoveRight(runForce);
                }
                else
                {
                    state = MoveLeft(runForce);
                }
            }

            // 攻撃Ａを押したとき
            if (game.InputManager.GetState(Keys.Left, JoystickButton.X) == ButtonState.Release)
            {
                SECall[Random.Next(4)].Play(game.SEVolume, 0, 0);
                state = "Attack_A";
                Attack = "Attack_A";
                AttackLaunched = false;
                AttackNearAffected = false;
                AnimationFrame = 0;
            }

            // 攻撃Ｂを押したとき
            if (game.InputManager.GetState(Keys.Right, JoystickButton.Y) == ButtonState.Release)
            {
                // If both attack keys are released in the same frame, this overwrites Attack_A.
                SECall[Random.Next(4)].Play(game.SEVolume, 0, 0);
                state = "Attack_B";
                Attack = "Attack_B";
                AttackLaunched = false;
                AnimationFrame = 0;
            }

            // With no input the state falls back to Idle; jumping alone does not change it.
            State = state;
        }

        private string MoveLeft(float dvx)
        {
            // A force is applied on each frame the key is held; the body's LinearDamping of 2 from
            // StandingEntity caps the resulting speed.
            Body.ApplyForce(new Vector2(-dvx, 0));

            var state = "Run";
            HorizontalFlip = false;

            return state;
        }

        private string MoveRight(float dvx)
        {
            Body.ApplyForce(new Vector2(dvx, 0));

            var state = "Run";
            HorizontalFlip = true;

            return state;
        }

        private void SetFlaskInitPos()
        {
            // Facing right uses the start angle minus 180 degrees and facing left uses its
            // negation: a start of 30 gives -150° or -30°.
            var flaskAngle = HorizontalFlip ? MathHelper.ToRadians(Info.FlaskAngleStart - 180) : MathHelper.ToRadians(-Info.FlaskAngleStart);

            // The 0.1-radian window between the limits holds the flask in place while the motor is
            // off.
            RevoluteJoint.SetLimits(flaskAngle, flaskAngle + 0.1f);
        }

        private void ManageAttacking()
        {
            // Compares with the attack's length in draw calls. The rest of the method still runs,
            // but with Attack null no launch fires and FlaskEnabled turns false.
            if (AnimationFrame >= Animation.Length(Attack) * 2)
            {
                Attack = null;
                RevoluteJoint.MotorEnabled = false;
                RevoluteJoint.LimitEnabled = true;
            }

            if (!AttackLaunched && Attack == "Attack_A" && AnimationFrame == Info.FlaskDelay * 2)
            {
                AttackLaunched = true;

                // フラスコの回転
                var speed = (Info.FlaskAngleEnd - Info.FlaskAngleStart) / (Info.FlaskDuration / 30f);
                if (!HorizontalFlip) speed = -speed;

                // Degrees per second over FlaskDuration/30 seconds: a start of 30, an end of 150
                // and a duration of 15 give 120 / 0.5 = 240°/s, negated when facing left. The
                // limits are dropped so the motor can sweep.
                RevoluteJoint.MotorSpeed = MathHelper.ToRadians(speed);
                RevoluteJoint.LimitEnabled = false;
                RevoluteJoint.MotorEnabled = true;
            }

            if (!AttackLaunched && Attack == "Attack_B" && AnimationFrame == Info.DropDelay * 2)
            {
                var velocity = Info.DropVelocity;

                var drop = new Drop(SideScroller, this, TextureAtlas);

                drop.Body.Position = Body.Position + Info.DropOffset / SideScroller.Scale;
                // A velocity of (6, 4) facing left becomes (-6, -4); negative Y is upward, as with
                // the jump impulse.
                drop.Body.LinearVelocity = new Vector2(HorizontalFlip ? velocity.X : -velocity.X, -velocity.Y);

                SideScroller.AddEntity(drop);

                AttackLaunched = true;
            }

            // The damage window in draw calls: with a delay of 5 and a duration of 15, the flask
            // hurts from frame 10 through frame 40.
            FlaskEnabled = AttackLaunched && Attack == "Attack_A" && AnimationFrame <= (Info.FlaskDelay + Info.FlaskDuration) * 2;
        }

        public override void OnDraw(float interval)
        {
            // Wasted stops counting one call before Length*2, so its last animation frame,
            // Length-1, is held.
            if (State != "Wasted" || AnimationFrame < Animation.Length("Wasted") * 2 - 1)
            {
                AnimationFrame++;
            }

            Animation.Update(State, AnimationFrame / 2, HorizontalFlip);

            base.OnDraw(interval);
        }

        private bool OnFlaskCollide(Fixture f1, Fixture f2, Contact c)
        {
            if (AttackNearAffected)
            {
                return true;
            }

            // 攻撃中でない場合はダメージを与えない
            if (!FlaskEnabled)
            {
                return true;
            }

            var target = f1.Body == Flask ? f2.Body : f1.Body;
            var go = target.Tag;

            // The flask never damages the player's own body.
            if (go is Player)
            {
                return true;
            }

            if (go is Enemy enemy)
            {
                enemy.AddDamage(1, Body);
                AttackNearAffected = true;
            }

            return true;
        }

        /// <summary>
        /// オーバーライド
        /// </summary>
        public override void AddDamage(int value, Body source)
        {
            SEDamage.Play((SideScroller.Game as PoisonGame).SEVolume, 0, 0);

            base.AddDamage(value, source);

            // Damage sound and knockback apply even when health is already low; the hit that
            // reaches zero or below switches to the wasted state, later hits leave it running.
            HP -= value;
            // HP + value is the health before the hit: 2 minus 3 gives -1 and triggers, while a
            // further hit taken from -1 does not.
            if (HP <= 0 && HP + value > 0)
            {
                OnKilled();
            }
        }

        protected virtual void OnKilled()
        {
            State = "Wasted";
            // Restarting the counter plays Wasted from its first frame.
            AnimationFrame = 0;
        }

        public bool OnMainFixtureCollide(Fixture f1, Fixture f2, Contact c)
        {
            var target = f1.Body == Body ? f2.Body : f1.Body;
            var go = target.Tag;

            // Once health is gone, further contacts are ignored.
            if (HP <= 0)
            {
                return true;
            }

            // Branches are tested in order and only the first match applies, so the last case
            // covers any other Enemy. The extra calls start a status on the scene's Abnormality
            // with the given argument.
            if (go is GeographyCone geographyCone)
            {
                AddDamage(100, geographyCone.Body);
            }
            else if (go is Caterpillar caterpillar)
            {
                AddDamage(2, caterpillar.Body);
            }
            else if (go is Duckbill duckbill)
            {
                AddDamage(2, duckbill.Body);
            }
            else if (go is Jellyfish jellyfish)
            {
                AddDamage(3, jellyfish.Body);
                (SideScroller as PoisonSideScroller).Abnormality.StartFreeze(3);
            }
            else if (go is Snail snail)
            {
                AddDamage(1, snail.Body);
                (SideScroller as PoisonSideScroller).Abnormality.StartPoison(2);
            }
            else if (go is Nettle nettle)
            {
                AddDamage(1, nettle.Body);
                (SideScroller as PoisonSideScroller).Abnormality.StartFreeze(1);
            }
            else if (go is Belladonna belladonna)
            {
                AddDamage(1, belladonna.Body);
                (SideScroller as PoisonSideScroller).Abnormality.StartFlash(2);
            }
            else if (go is Slime slime)
            {
                AddDamage(1, slime.Body);
                (SideScroller as PoisonSideScroller).Abnormality.StartPoison(2);
            }
            else if (go is Poison poison)
            {
                AddDamage(1, poison.Body);
                (SideScroller as PoisonSideScroller).Abnormality.StartInverted(2);
            }
            else if (go is Enemy enemy)
            {
                AddDamage(1, enemy.Body);
            }

            return true;
        }
    }
}
