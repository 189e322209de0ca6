/*
 * Runs a side-scrolling scene on a physics World and keeps a set of entities whose bodies live in
 * the world and whose geometry lives in the batch renderer. Each update first applies queued
 * removals and additions, then calls every entity's Update and steps the world unless paused.
 * OnBeforeDraw then copies body positions onto the geometry. While either loop runs, IsEnumerating
 * is set, so AddEntity and RemoveEntity only queue their work and the entity set is not changed
 * mid-iteration.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using nkast.Aether.Physics2D.Dynamics;
using Geometry = sollavex.Millefoglie.Geometry;

namespace sollavex.Millefoglie
{
    public class SideScroller : Scene
    {
        public Entity Player { get; protected set; }
        public bool IsPaused { get; protected set; } = false;
        /// <summary>
        /// Pixels per physics unit: a Scale of 100 makes one world unit 100 pixels.
        /// </summary>
        public float Scale { get; private set; }
        public float Gravity { get; private set; }

        public World World { get; private set; }
        public IEnumerable<Entity> Entities { get => _Entities.AsEnumerable(); }
        readonly HashSet<Entity> _Entities;

        public bool IsEnumerating { get; private set; } = false;
        readonly Queue<Entity> AddQueue, RemoveQueue;



        public SideScroller(Game game, MultiContentManager contentManager, float scale = 100, float gravity = 9.8f) : base(game, contentManager)
        {
            Scale = scale;
            Gravity = gravity;
            // Gravity acts along positive y. Multithread thresholds of int.MaxValue can never be
            // exceeded, which keeps contact processing on one thread.
            World = new World(new Vector2(0, gravity))
            {
                ContactManager =
                {
                    VelocityConstraintsMultithreadThreshold = int.MaxValue,
                    PositionConstraintsMultithreadThreshold = int.MaxValue,
                    CollideMultithreadThreshold = int.MaxValue
                }
            };

            _Entities = new HashSet<Entity>();
            AddQueue = new Queue<Entity>();
            RemoveQueue = new Queue<Entity>();
        }


        public override void OnUpdate(float interval)
        {
            // Removals run before additions, so an entity queued for both in the same frame ends
            // up present.
            FlushQueues();


            // Update
            IsEnumerating = true;
            foreach (var entity in _Entities)
            {
                entity.Update(interval);
            }
            // Pausing freezes physics only; entities still receive Update.
            if (!IsPaused)
            {
                World.Step(interval);
            }
            IsEnumerating = false;


            // OnUpdate of GeometryBatchRenderer
            base.OnUpdate(interval);
        }


        /// <summary>
        /// This Method in "Updatable" phase. Thre is no guarantee that the "Game.IsFixedTimeStep" property is true.
        /// </summary>
        /// <param name="interval"></param>
        public virtual void OnBeforeDraw(float interval)
        {
            // Geometry in entity will be update here.

            IsEnumerating = true;
            // Geometry positions are refreshed only here, so drawing shows the body positions from
            // the most recent call.
            foreach (var entity in _Entities)
            {
                entity.OnDraw(interval);
            }
            IsEnumerating = false;
        }


        public override void OnDraw(float interval)
        {
            base.OnDraw(interval);
        }


        public void AddEntity(Entity entity, bool isPlayer = false)
        {
            if (IsEnumerating)
            {
                AddQueue.Enqueue(entity);
                return;
            }


            if (isPlayer)
            {
                Player = entity;
            }

            Add(entity);
        }
        void Add(Entity entity)
        {
            _Entities.Add(entity);
            World.AddAsync(entity.Body);
            GeometryBatchRenderer.AddGeometry(entity.Geometry);
            // OnAdded runs last, after the body and geometry are registered.
            entity.OnAdded();
        }


        /// <summary>
        /// Entityのリモート予約をする。予約は終了フレームで実行される
        /// </summary>
        /// <param name="entity">リモートを行うEntity</param>
        public void RemoveEntity(Entity entity)
        {
            if (IsEnumerating)
            {
                RemoveQueue.Enqueue(entity);
                return;
            }

            Remove(entity);
        }
        void Remove(Entity entity)
        {
            _Entities.Remove(entity);
            World.RemoveAsync(entity.Body);
            GeometryBatchRenderer.RemoveGeometry(entity.Geometry);
        }


        void FlushQueues()
        {
            while (RemoveQueue.TryDequeue(out var removeEntity)) Remove(removeEntity);
            while (AddQueue.TryDequeue(out var addEntity)) Add(addEntity);
        }


        #region Draw Debug
#pragma warning disable IDE0060 // 未使用のパラメーターを削除します
        /// <summary>
        /// Conditional removes every call to these methods from builds without DEBUG; their bodies
        /// are empty.
        /// </summary>
        [Conditional("DEBUG")]
        public void InitDebug(ContentManager contentManager) { }
#pragma warning restore IDE0060 // 未使用のパラメーターを削除します
        

        [Conditional("DEBUG")]
        public void DrawDebug(float interval, Vector2 offset) { }
        #endregion
    }
}
