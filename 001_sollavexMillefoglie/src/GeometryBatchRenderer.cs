/*
 * Draws every registered Geometry with one shared Effect. Each frame it packs all of them into a
 * single index buffer and vertex buffer, then issues one indexed draw per run of same-texture
 * triangles. Shapes are filed by ZOrder, then by texture. The SortedDictionary walks ZOrder
 * ascending, so higher values are drawn later and end up in front. Once AddGeometry has set a
 * shape's Renderer, the shape calls Add and Remove itself when its texture or ZOrder changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace sollavex.Millefoglie
{
    public class GeometryBatchRenderer
    {
        private GraphicsDevice GraphicsDevice;
        private IndexBuffer IndexBuffer;
        private VertexBuffer VertexBuffer;
        private Effect Effect;
        private Texture2D NullTexture;

        /// <summary>
        /// Nesting is ZOrder, then texture, then shapes. A texture-less shape is filed under
        /// NullTexture, because a dictionary key cannot be null.
        /// </summary>
        private SortedDictionary<int, Dictionary<Texture2D, HashSet<Geometry>>> Geometries = new SortedDictionary<int, Dictionary<Texture2D, HashSet<Geometry>>>();
        private GeometryBatch[] Batches = new GeometryBatch[0];

        private int[] Indices = new int[0];
        private VertexPositionColorTexture[] Vertices = new VertexPositionColorTexture[0];

        public GeometryBatchRenderer(Game game, Effect effect)
        {
            GraphicsDevice = game.GraphicsDevice;
            Effect = effect;
            // This asset must exist in the game's content. It stands in for a missing texture,
            // both as a key and as the texture bound for drawing.
            NullTexture = game.Content.Load<Texture2D>("Texture\\_NullTexture");
            // Creates the GPU buffers up front so SetData always has a buffer to write to.
            EnsureBufferCapacity(1, 1);
        }

        public void Draw()
        {
            var batchLen = UpdateBatches();

            for (var j = 0; j < batchLen; j++)
            {
                var batch = Batches[j];
                // Skips empty batches, such as the one left when nothing is drawn.
                if (batch.TriangleCount == 0)
                {
                    continue;
                }

                Effect.Parameters["Texture"].SetValue(batch.Texture);

                foreach (var pass in Effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // The base vertex is 0 because UpdateBatches has already rebased every index
                    // onto the shared vertex array.
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, batch.IndexOffet, batch.TriangleCount);
                }
            }
        }

        /// <summary>
        /// Update batch info and each vertices' transform, and fill the arrays.
        /// </summary>
        private int UpdateBatches()
        {
            var iIndex = 0;
            var iVertex = 0;
            var iBatch = 0;

            // ジオメトリをGPU未転送の頂点配列や頂点インデックス配列に入れる
            GeometryBatch geometryBatch = default;
            foreach (var (_, textureDict) in Geometries)
            {
                foreach (var (geometryTex, geometrySet) in textureDict)
                {
                    // 結合できる所では結合する
                    if (geometryBatch.TriangleCount > 0 && geometryBatch.Texture != geometryTex)
                    {
                        Utils.EnsureArrayCapacity(ref Batches, iBatch + 1);
                        Batches[iBatch] = geometryBatch;
                        iBatch++;
                        geometryBatch = new GeometryBatch { IndexOffet = iIndex };
                    }

                    // A new batch starts only on a texture change, so same-texture groups that
                    // follow each other, even across ZOrder levels, share one draw call.
                    foreach (var geometry in geometrySet)
                    {
                        // Shapes with IsDrawn false add no triangles, indices or vertices.
                        if (!geometry.IsDrawn)
                        {
                            continue;
                        }

                        geometryBatch.TriangleCount += geometry.TriangleCount;
                        geometryBatch.Texture = geometryTex;

                        // 配列のサイズを先に確定させておく
                        EnsureBufferCapacity(iIndex + geometry.Indices.Length, iVertex + geometry.Vertices.Length);

                        // 頂点インデックスをコピー
                        for (var i = 0; i < geometry.Indices.Length; i++)
                        {
                            // Each shape's indices are local to its own vertices, so they are
                            // shifted by the vertex count already written. Example: a second quad
                            // written after a first quad's 4 vertices turns {0,1,2,0,2,3} into
                            // {4,5,6,4,6,7}.
                            Indices[iIndex + i] = geometry.Indices[i] + iVertex;
                        }
                        iIndex += geometry.Indices.Length;

                        // モデル行列から出る座標と追加情報を入れる
                        geometry.CopyVertices(Vertices.AsSpan(iVertex));
                        iVertex += geometry.Vertices.Length;
                    }
                }
            }

            // The last open batch is stored after the loops. It may hold zero triangles, which
            // Draw skips.
            Utils.EnsureArrayCapacity(ref Batches, iBatch + 1);
            Batches[iBatch] = geometryBatch;
            iBatch++;

            // 連続するポリゴン群をGPU上のバッファにコピー
            if (iIndex > 0 && iVertex > 0)
            {
                // This runs only when something was written; otherwise the buffers keep their old
                // contents and the only batch is empty.
                IndexBuffer.SetData(Indices, 0, iIndex);
                GraphicsDevice.Indices = IndexBuffer;

                VertexBuffer.SetData(Vertices, 0, iVertex);
                GraphicsDevice.SetVertexBuffer(VertexBuffer);
            }
            return iBatch;
        }

        private void EnsureBufferCapacity(int index, int vertex)
        {
            // When this returns true for a grown array, the GPU buffer is recreated at the array's
            // new length, so SetData never writes past it.
            if (Utils.EnsureArrayCapacity(ref Indices, index))
            {
                IndexBuffer?.Dispose();
                IndexBuffer = new IndexBuffer(GraphicsDevice, IndexElementSize.ThirtyTwoBits, Indices.Length, BufferUsage.WriteOnly);
            }

            if (Utils.EnsureArrayCapacity(ref Vertices, vertex))
            {
                VertexBuffer?.Dispose();
                VertexBuffer = new VertexBuffer(GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, Vertices.Length, BufferUsage.WriteOnly);
            }
        }

        public void AddGeometry(Geometry geometry)
        {
            Add(geometry);
            // Add runs before Renderer is set; the shape's own setters re-file it only once
            // Renderer is non-null.
            geometry.Renderer = this;
        }

        public void RemoveGeometry(Geometry geometry)
        {
            // The shape must be registered under its current ZOrder and texture, since Remove
            // indexes both dictionaries directly.
            Remove(geometry);
            geometry.Renderer = null;
        }

        internal void Add(Geometry geometry)
        {
            if (!Geometries.ContainsKey(geometry.ZOrder))
            {
                Geometries[geometry.ZOrder] = new Dictionary<Texture2D, HashSet<Geometry>>();
            }
            var dict = Geometries[geometry.ZOrder];

            var tex = geometry.Texture ?? NullTexture;

            if (!dict.ContainsKey(tex))
            {
                dict[tex] = new HashSet<Geometry>();
            }
            dict[tex].Add(geometry);
        }

        internal void Remove(Geometry geometry)
        {
            var tex = geometry.Texture ?? NullTexture;
            var geometries = Geometries[geometry.ZOrder][tex];
            geometries.Remove(geometry);
            if (geometries.Count == 0)
            {
                // Empty texture sets are dropped so UpdateBatches no longer visits them.
                Geometries[geometry.ZOrder].Remove(tex);
            }
        }
    }

}
