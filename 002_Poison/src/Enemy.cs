using sollavex.Millefoglie;
using nkast.Aether.Physics2D.Dynamics;

namespace Poison
{
    /// <summary>
    /// このクラスは、すべての敵を表します。
    /// </summary>
    abstract class Enemy : StandingEntity
    {
        /// <summary>
        /// この値は、敵が死亡しているかどうかを返します。
        /// </summary>
        public bool Dead { get; private set; }
        /// <summary>
        /// この値は、敵が削除されたかどうかを返します。
        /// </summary>
        public bool IsRemoved { get; protected set; }
        /// <summary>
        /// この値は、敵の体力を返します。
        /// </summary>
        public int HP { get; protected set; } = 1;

        /// <summary>
        /// この値は、敵のスプライトの透明度を0～255で返します。
        /// </summary>
        public int Fade { get; protected set; } = 255;

        /// <summary>
        /// <see cref="Enemy"/>の新しいインスタンスを作成します。
        /// </summary>
        protected Enemy(SideScroller sideScroller, StandingEntityInfo info) : base(sideScroller, info)
        {
            // The large mass makes enemies hard to push around. MoveToPlayer scales its force by
            // mass to make up for it.
            Body.Mass = 1000;
            HP = Info.MaxHP;
        }
        public override void AddDamage(int value, Body source)
        {
            // Every hit scores DamageScore, even after HP has reached zero.
            base.AddDamage(value, source);
            HP -= value;
            (SideScroller as PoisonSideScroller).Score += Info.DamageScore;
            // OnKilled runs once, on the hit that takes HP to zero or below; later hits on the
            // dead enemy score no KilledScore.
            if (HP <= 0 && !Dead)
            {
                OnKilled();
            }
        }
        protected virtual void OnKilled()
        {
            (SideScroller as PoisonSideScroller).Score += Info.KilledScore;
            Dead = true;
        }

    }
}
