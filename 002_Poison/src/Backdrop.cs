/*
 * Draws one background texture as two adjacent sprites, the second mirrored, that scroll at Ratio
 * times the camera's speed for parallax. Update must receive the view centre each frame; it shifts
 * the pair by whole texture widths so they stay around that point.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Poison
{
    /// <summary>
    /// このクラスは、背景 を描画するコンポーネントです。 <see cref="Game"/>内で使用してください。そしてゲーム内のシーン <see cref="Scene"/>によって中身を操作できます。
    /// </summary>
    class Backdrop : GeometryBatchRenderer
    {
        /// <summary>
        /// 背景を複製するための２枚のスプライトのうち、１枚目のスプライトを取得します。１枚目のスプライトはこのコンポーネントのメンバとして登録されています。
        /// </summary>
        public Sprite Sprite0 { get; private set; }
        /// <summary>
        /// 背景を複製するための２枚のスプライトのうち、２枚目のスプライトを取得します。２枚目のスプライトはこのコンポーネントのメンバとして登録されています。
        /// </summary>
        public Sprite Sprite1 { get; private set; }
        /// <summary>
        /// 常に固定位置 (<see cref="Update(Vector2)"/>で登録された座標のX座標に <see cref="Ratio"/>を乗算した値)に表示される背景との対比を取得します。
        /// </summary>
        public float Ratio { get; private set; }
        internal Backdrop(Game game, Effect effect, BackdropLocation location) : base(game, effect)
        {
            Ratio = location.Ratio;
            // The texture is chosen by the location's name, and both sprites share it.
            var texture = game.Content.Load<Texture2D>($"Texture\\Backdrop\\{location.Name}");
            Sprite0 = new Sprite()
            {
                Texture = texture
            };
            AddGeometry(Sprite0);

            Sprite1 = new Sprite()
            {
                Texture = texture,
                HorizontalFlip = true
            };
            AddGeometry(Sprite1);
        }
        internal void Update(Vector2 center)
        {
            //表示位置を背景の幅で割ることで x座標の表示位置mod(剰余)を計算できる
            var x = center.X; ;
            var width = Sprite0.Texture.Bounds.Size.X;
            // Counts how many whole widths the pattern has fallen behind the view. For Ratio 0.5,
            // width 1000 and x 3000: 1500 / 1000 − 0.5 = 1, floor 1.
            var count = (int)MathF.Floor(((1 - Ratio) * x) / width - 0.5f);
            // With that count the sprites land at 1500 + 1000 = 2500 and 3500.
            Sprite0.Position = new Vector2(x * Ratio + width * count, 0);
            Sprite1.Position = new Vector2(x * Ratio + width * (count + 1), 0);
        }
    }
}
