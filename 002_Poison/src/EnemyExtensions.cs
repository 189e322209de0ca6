/*
 * Shared enemy behaviours: chasing the player, spawning EnemyDrop projectiles in a ring or aimed
 * at a target, and switching to a melee state. Ranges, offsets and speeds are given in pixels and
 * converted with the scroller's Scale, because bodies live in physics units.
 */
using sollavex.Millefoglie;
using sollavex.Millefoglie.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    static class EnemyExtensions
    {
        /// <summary>
        /// 敵からプレイヤーに向かって移動するメソッド
        /// </summary>
        /// <param name="e">敵</param>
        /// <param name="range">プレイヤーを追跡する際の範囲</param>
        public static void MoveToPlayer(this Enemy e, float range)
        {
            var ss = e.SideScroller;
            var v = e.SideScroller.Player.Body.Position - e.Body.Position;
            // Squared pixel distance against squared range avoids a square root; range 200 means
            // beyond 40000 the enemy does nothing.
            if ((v * ss.Scale).LengthSquared() > range * range)
            {
                return;
            }
            v.Normalize();
            // Scaling by mass makes the acceleration equal RunForce whatever the enemy's mass.
            e.Body.ApplyForce(v * e.Info.RunForce * e.Body.Mass);
        }
        /// <summary>
        /// 敵から自分を中心に放射状にドロップを生成する
        /// </summary>
        /// <param name="textureAtlas">ドロップ画像のもととなるテクスチャの設計図</param>
        /// <param name="key">使う画像の名前</param>
        /// <param name="count">生成するドロップの数</param>
        /// <param name="offset">敵からドロップ生成位置までの距離</param>
        /// <param name="speed">生成するドロップの速度</param>
        public static void Radiate(this Enemy e, TextureAtlas textureAtlas, string key, int count, float offset, float speed)
        {
            // Evenly spaced angles: count 12 gives 30° steps, and j = 0 points along +X.
            for (int j = 0; j < count; j++)
            {
                (float sin, float cos) = MathUtils.CalcSinCos(2 * MathF.PI * j / count);
                var v = new Vector2(cos, sin);
                var enemyDrop = new EnemyDrop(e.SideScroller, e, textureAtlas, key);
                // Each drop starts offset pixels from the centre along its own direction, so the
                // ring does not begin stacked at one point.
                enemyDrop.Body.Position = e.Body.Position + v * offset / e.SideScroller.Scale;
                enemyDrop.Body.LinearVelocity = v * speed / e.SideScroller.Scale;
                e.SideScroller.AddEntity(enemyDrop, false);
            }
        }
        /// <summary>
        /// 敵から任意のEntity(基本はプレイヤー)の方向へドロップを生成する
        /// </summary>
        /// <param name="textureAtlas">ドロップ画像のもととなるテクスチャの設計図</param>
        /// <param name="key">使う画像の名前</param>
        /// <param name="target">生成するドロップの方向を決める際に参照するオブジェクト</param>
        /// <param name="speed">生成するドロップの速度</param>
        public static void Shoot(this Enemy e, TextureAtlas textureAtlas, string key, Entity target, float speed)
        {
            var v = target.Body.Position - e.Body.Position;
            v.Normalize();
            var enemyDrop = new EnemyDrop(e.SideScroller, e, textureAtlas, key);
            // Spawns one pixel from the centre along the aim, since the unit vector is only
            // divided by Scale.
            enemyDrop.Body.Position = e.Body.Position + v / e.SideScroller.Scale;
            enemyDrop.Body.LinearVelocity = v * speed / e.SideScroller.Scale;
            e.SideScroller.AddEntity(enemyDrop, false);
        }
        /// <summary>
        /// 敵から任意のEntity(基本はプレイヤー)の方向へドロップを生成する
        /// </summary>
        /// <param name="geometry">ドロップ画像に使われるGeometry(SS6Emitterは非対応)</param>
        /// <param name="target">生成するドロップの方向を決める際に参照するオブジェクト</param>
        /// <param name="speed">生成するドロップの速度</param>
        public static void Shoot(this Enemy e, Geometry geometry, Entity target, float speed)
        {
            var v = target.Body.Position - e.Body.Position;
            v.Normalize();
            // This overload uses the supplied geometry for the drop instead of an atlas image.
            var enemyDrop = new EnemyDrop(e.SideScroller, e, geometry);
            enemyDrop.Body.Position = e.Body.Position + v / e.SideScroller.Scale;
            enemyDrop.Body.LinearVelocity = v * speed / e.SideScroller.Scale;
            e.SideScroller.AddEntity(enemyDrop, false);
        }
        /// <summary>
        /// 範囲内に来たら近距離技を当てる
        /// </summary>
        /// <param name="e">敵</param>
        /// <param name="range">近距離技,遠距離技を決める境界の長さ</param>
        /// <param name="attackName">attackName</param>
        public static void NearAttack(this AnimatedEnemy e, float range, string attackName)
        {
            //Wastedの敵は攻撃を行わないで終了
            if (e.State == "Wasted")
            {
                // A dying enemy keeps playing Wasted.
                return;
            }

            var ss = e.SideScroller;

            // Entering range starts the attack clip from frame 0, and an ongoing attack is not
            // restarted. The else branch returns any state to Idle once the counter reaches twice
            // the attack clip's length, e.g. 16 for an 8-frame clip. A player still in range then
            // triggers the attack again on the next call.
            if ((((ss.Player.Body.Position - e.Body.Position) * ss.Scale).LengthSquared() <= range * range) && e.State != attackName)
            {
                e.State = attackName;
                e.AnimationFrame = 0;
            }
            else if (e.AnimationFrame >= e.Animation.Length(attackName) * 2)
            {
                e.State = "Idle";
                e.AnimationFrame = 0;
            }
        }

    }

}
