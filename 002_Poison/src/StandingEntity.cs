/*
 * StandingEntityInfo carries a character's stats, read from Data\<name>.json. StandingEntity
 * builds a dynamic, fixed-rotation body with an elliptical main fixture and a small sensor at its
 * foot whose contacts decide IsStanding. It also gives subclasses a knockback in AddDamage, which
 * they extend.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Dynamics.Contacts;

namespace Poison
{
    class StandingEntityInfo
    {
        [JsonProperty("maxHP")]
        public int MaxHP { get; set; }

        [JsonProperty("size")]
        [JsonConverter(typeof(Vector2Converter))]
        public Vector2 Size { get; set; }

        [JsonProperty("scale")]
        [JsonConverter(typeof(Vector2Converter))]
        public Vector2 Scale { get; set; }

        [JsonProperty("runForce")]
        public float RunForce { get; set; }

        [JsonProperty("jumpPulse")]
        public float JumpPulse { get; set; }

        [JsonProperty("damageScore")]
        public int DamageScore { get; set; }

        [JsonProperty("killedScore")]
        public int KilledScore { get; set; }

        public static T Load<T>(MultiContentManager contentManager, string assetName)
            where T : StandingEntityInfo
        {
            // The JSON is read and parsed afresh on every call, with no caching.
            return JsonConvert.DeserializeObject<T>(contentManager.ContentDirectories.ReadAllText(@"Data\" + assetName + ".json"));
        }
    }

    abstract class StandingEntity : Entity
    {
        public bool IsStanding => StandingCount > 0;
        /// <summary>
        /// A count rather than a flag, because the foot can touch several fixtures at once:
        /// touching two tiles gives 2, and leaving one of them keeps it standing.
        /// </summary>
        private int StandingCount;

        public StandingEntityInfo Info { get; private set; }

        protected StandingEntity(SideScroller sideScroller, StandingEntityInfo info)
            : base(sideScroller)
        {
            Info = info;

            CreateBody(info.Size);

            // Half the height downward: a size of (40, 60) gives (0, 30).
            Offset = info.Size * new Vector2(0, 0.5f);
        }

        private void CreateBody(Vector2 size)
        {
            Body = new Body()
            {
                BodyType = BodyType.Dynamic,
                FixedRotation = true,
                LinearDamping = 2,
                Tag = this,
            };

            // Radii of half the size in world units, with 8 vertices and density 1.
            var mainFixture = Body.CreateEllipse(size.X / 2f / SideScroller.Scale, size.Y / 2f / SideScroller.Scale, 8, 1);
            mainFixture.Restitution = 0;
            mainFixture.Friction = 0.1f;

            // Centred on the bottom edge of the ellipse.
            var foot = Body.CreateCircle(5f / SideScroller.Scale, 0.01f, new Vector2(0, size.Y / 2f / SideScroller.Scale));

            foot.IsSensor = true;

            foot.Friction = 0f;
            foot.Restitution = 0f;

            foot.OnCollision += OnCollide;
            foot.OnSeparation += OnSeparate;
        }

        private bool OnCollide(Fixture f1, Fixture f2, Contact c)
        {
            StandingCount++;
            return true;
        }

        private void OnSeparate(Fixture f1, Fixture f2, Contact c)
        {
            StandingCount--;
        }

        public override void Update(float interval)
        {
            base.Update(interval);
        }

        public virtual void AddDamage(int value, Body source)
        {
            if (source != null)
            {
                var dh = Body.Position - source.Position;
                // Scaling by mass makes the velocity change (±5, -2) whatever the mass: away from
                // the source horizontally, to the left when level with it, and upward.
                Body.ApplyLinearImpulse(new Vector2(dh.X > 0 ? 5f : -5f, -2f) * Body.Mass);
            }
        }
    }
}
