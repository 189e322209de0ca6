/*
 * Builds the entity for one level location from its Name, which selects the class and also names
 * its data file and art. The thirteen animated kinds load StandingEntityInfo from Data\<name>.json
 * plus an SS6Animation of the same name. The seven sprite kinds load StaticEnemyInfo and a single
 * texture from Texture\<name>. Each created entity then has its body moved to the location's
 * position converted to world units, and any other name throws.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using Sprite = sollavex.Millefoglie.Sprite;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using nkast.Aether.Physics2D.Dynamics;


namespace Poison
{
    static class StandingEntityFactory
    {
        /// <summary>
        /// Each call reads and parses the kind's JSON again, even when several locations share a
        /// name.
        /// </summary>
        public static StandingEntity Create(MultiContentManager contentManager, SideScroller sideScroller, EnemyLocation location)
        {
            StandingEntity entity;

            // The match is exact and case-sensitive, so a name that differs only in case reaches
            // the default branch.
            switch (location.Name)
            {
                // Each case sits in its own block so info and animation can be redeclared; the
                // animated cases differ only in the class they construct.
                case "Tako":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Tako(sideScroller, info, animation);
                    }
                    break;
                // Snail contact costs the player 1 HP and calls Abnormality.StartPoison(2) in
                // Player.OnMainFixtureCollide.
                case "Snail":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Snail(sideScroller, info, animation);
                    }
                    break;
                case "Fugu":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Fugu(sideScroller, info, animation);
                    }
                    break;
                // Belladonna contact costs the player 1 HP and calls StartFlash(2).
                case "Belladonna":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Belladonna(sideScroller, info, animation);
                    }
                    break;
                // Caterpillar contact, like Duckbill contact, costs the player 2 HP.
                case "Caterpillar":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Caterpillar(sideScroller, info, animation);
                    }
                    break;
                case "Cowbane":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Cowbane(sideScroller, info, animation);
                    }
                    break;
                case "Duckbill":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Duckbill(sideScroller, info, animation);
                    }
                    break;
                case "HexaCrown":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new HexaCrown(sideScroller, info, animation);
                    }
                    break;
                // Nettle contact costs the player 1 HP and calls StartFreeze(1).
                case "Nettle":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Nettle(sideScroller, info, animation);
                    }
                    break;
                case "SeaSerpent":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new SeaSerpent(sideScroller, info, animation);
                    }
                    break;
                case "Scorpion":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Scorpion(sideScroller, info, animation);
                    }
                    break;
                case "Snake":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new Snake(sideScroller, info, animation);
                    }
                    break;
                case "WaspNest":
                    {
                        var info = StandingEntityInfo.Load<StandingEntityInfo>(contentManager, location.Name);
                        var animation = new SS6Animation(contentManager, location.Name);
                        entity = new WaspNest(sideScroller, info, animation);
                    }
                    break;
                // From here on the info is typed StaticEnemyInfo, whose extra fields come from the
                // same JSON; Medicine, for one, uses its Offset as the sprite centre.
                case "Gangaze":
                    {
                        var info = StandingEntityInfo.Load<StaticEnemyInfo>(contentManager, location.Name);
                        // Only the texture is set; any centring is left to the entity's
                        // constructor.
                        var sprite = new Sprite()
                        {
                            Texture = contentManager.Load<Texture2D>(@"Texture\" + location.Name)
                        };
                        entity = new Gangaze(sideScroller, info, sprite);
                    }
                    break;
                case "Jellyfish":
                    {
                        
                        // Jellyfish contact costs the player 3 HP and calls StartFreeze(3).
                        var info = StandingEntityInfo.Load<StaticEnemyInfo>(contentManager, location.Name);
                        var sprite = new Sprite()
                        {
                            Texture = contentManager.Load<Texture2D>(@"Texture\" + location.Name)
                        };
                        entity = new Jellyfish(sideScroller, info, sprite);
                    }
                    break;
                case "Wasp":
                    {
                        var info = StandingEntityInfo.Load<StaticEnemyInfo>(contentManager, location.Name);
                        var sprite = new Sprite()
                        {
                            Texture = contentManager.Load<Texture2D>(@"Texture\" + location.Name)
                        };
                        entity = new Wasp(sideScroller, info, sprite);
                    }
                    break;
                // Slime contact costs the player 1 HP and calls StartPoison(2).
                case "Slime":
                    {
                        var info = StandingEntityInfo.Load<StaticEnemyInfo>(contentManager, location.Name);
                        var sprite = new Sprite()
                        {
                            Texture = contentManager.Load<Texture2D>(@"Texture\" + location.Name)
                        };
                        entity = new Slime(sideScroller, info, sprite);
                    }
                    break;
                // Contact with this kind costs the player 100 HP.
                case "GeographyCone":
                    {
                        var info = StandingEntityInfo.Load<StaticEnemyInfo>(contentManager, location.Name);
                        var sprite = new Sprite()
                        {
                            Texture = contentManager.Load<Texture2D>(@"Texture\" + location.Name)
                        };
                        entity = new GeographyCone(sideScroller, info, sprite);
                    }
                    break;
                // Contact costs the player 1 HP and calls StartInverted(2); Player.ManageControl
                // swaps left and right while InvertedRestTime is above zero.
                case "Poison":
                    {
                        var info = StandingEntityInfo.Load<StaticEnemyInfo>(contentManager, location.Name);
                        var sprite = new Sprite()
                        {
                            Texture = contentManager.Load<Texture2D>(@"Texture\" + location.Name)
                        };
                        entity = new Poison(sideScroller, info, sprite);
                    }
                    break;
                // Not an enemy: when the player touches it, it is removed and the player's health
                // and status are restored.
                case "Medicine":
                    {
                        var info = StandingEntityInfo.Load<StaticEnemyInfo>(contentManager, location.Name);
                        var sprite = new Sprite()
                        {
                            Texture = contentManager.Load<Texture2D>(@"Texture\" + location.Name)
                        };
                        entity = new Medicine(sideScroller, info, sprite);
                    }
                    break;
                default:
                    // Thrown with the unmatched name as its message.
                    throw new System.NotSupportedException(location.Name);
            }

            // Every branch either assigns entity or throws, so entity is always set here. The body
            // is made in the StandingEntity constructor, and positions are pixels divided by
            // Scale, so (640, 320) with a Scale of 64 becomes (10, 5).
            entity.Body.Position = location.Position / sideScroller.Scale;

            return entity;
        }
    }
}
