/*
 * Base for anything the batch renderer draws. Subclasses fill Indices, Vertices and UVs in local
 * pixel space, and this class turns them into transformed, coloured vertices. Each shape's own
 * matrix is rebuilt lazily from Center, Scale, Rotate and Position. A parent/child tree passes a
 * second matrix down, recomputed only after a change marks the subtree. Texture and ZOrder are the
 * keys the renderer files a shape under, so changing either re-files it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollavex.Millefoglie
{
    public abstract class Geometry
    {
        internal int TriangleCount
        {
            // Null Indices count as zero triangles; six indices make two.
            get => (Indices?.Length ?? 0) / 3;
        }

        internal int[] Indices { get; set; }
        internal Vector2[] Vertices { get; set; }
        internal Vector2[] UVs { get; set; }

        internal GeometryBatchRenderer Renderer { get; set; }

        private Texture2D _Texture;
        internal Texture2D Texture
        {
            get => _Texture;
            set
            {
                if (_Texture == value)
                {
                    return;
                }
                // The renderer finds shapes by their current texture, so removal must use the old
                // value and the new one is added only afterwards.
                Renderer?.Remove(this);
                _Texture = value;
                Renderer?.Add(this);
            }
        }

        private int _ZOrder;

        /// <summary>
        /// Higher one is on front. Negative is allowed.
        /// </summary>
        public int ZOrder
        {
            get => _ZOrder;
            set
            {
                if (_ZOrder == value)
                {
                    return;
                }
                // The renderer's entry is keyed by the old ZOrder, so it is removed before the
                // value changes.
                Renderer?.Remove(this);
                _ZOrder = value;
                Renderer?.Add(this);
            }
        }

        public Color Color { get; set; } = new Color(255, 255, 255);

        internal void CopyVertices(Span<VertexPositionColorTexture> span)
        {
            // XNA multiplies row vectors, so the shape's own transform applies first and the
            // parent chain's after it.
            var matrix = SelfTransform * InheritedTransform;
            // Assumes UVs has at least as many entries as Vertices, and that span has room for all
            // of them.
            for (var i = 0; i < Vertices.Length; i++)
            {
                var pos = Vector3.Transform(new Vector3(Vertices[i], 0.0f), matrix);
                span[i] = new VertexPositionColorTexture(pos, Color, UVs[i]);
            }
        }

        private bool _TransformDirty = true;
        private bool TransformDirty
        {
            get => _TransformDirty;
            set
            {
                if (_TransformDirty == value)
                {
                    return;
                }
                _TransformDirty = value;

                // Only setting the flag to true marks this shape and all its descendants as
                // needing a new inherited matrix; clearing it does not.
                if (_TransformDirty)
                {
                    PropagateDirty();
                }
            }
        }

        private Vector2 _Center;
        public Vector2 Center
        {
            get => _Center;
            set
            {
                if (_Center == value)
                {
                    return;
                }
                _Center = value;
                TransformDirty = true;
            }
        }

        private float _Rotate;
        public float Rotate
        {
            get => _Rotate;
            set
            {
                if (_Rotate == value)
                {
                    return;
                }
                _Rotate = value;
                TransformDirty = true;
            }
        }

        private Vector2 _Position;
        public Vector2 Position
        {
            get => _Position;
            set
            {
                // Unlike Center and Rotate, there is no equality check here, so every assignment
                // marks the transform dirty.
                _Position = value;
                TransformDirty = true;
            }
        }

        private Vector2 _Scale = new Vector2(1f, 1f);
        public Vector2 Scale
        {
            get => _Scale;
            set
            {
                _Scale = value;
                TransformDirty = true;
            }
        }

        private Matrix _SelfTransform;
        internal Matrix SelfTransform
        {
            get
            {
                if (TransformDirty)
                {
                    CalcSelfTransform();
                }
                return _SelfTransform;
            }
        }
        private Matrix _InheritedTransform = Matrix.Identity;

        internal Matrix InheritedTransform
        {
            get
            {
                if (Parent != null && InheritedDirty)
                {
                    // Built lazily from the parent chain, and recomputed only after PropagateDirty
                    // marks this shape. A parent that has moved since it last computed its own
                    // transform computes it first, so its children transform is current.
                    if (Parent.TransformDirty) Parent.CalcSelfTransform();
                    _InheritedTransform = Parent.ChildrenTransform * Parent.InheritedTransform;
                    InheritedDirty = false;
                }
                InheritedDirty = false;
                return _InheritedTransform;
            }
        }

        public void CalcSelfTransform()
        {
            // Order: move Center to the origin, scale, rotate about it, then place it at Position.
            // Example: with Center (16,16), Position (100,50) and no scale or rotation, local
            // (16,16) lands at (100,50).
            var translateFromCenter = Matrix.CreateTranslation(-_Center.X, -_Center.Y, 0);
            var scale = Matrix.CreateScale(_Scale.X, _Scale.Y, 1);
            var rotate = Matrix.CreateRotationZ(_Rotate);
            var translatePos = Matrix.CreateTranslation(_Position.X, _Position.Y, 0);
            _SelfTransform = translateFromCenter * scale * rotate * translatePos;
            // Children skip the center shift, so a child's local origin sits at the parent's
            // Position, where the parent's Center lands.
            ChildrenTransform = scale * rotate * translatePos;
            TransformDirty = false;
        }

        private Matrix ChildrenTransform = Matrix.Identity;
        private bool InheritedDirty = true;

        private Geometry _Parent = null;
        public Geometry Parent { get => _Parent; }

        private HashSet<Geometry> _Children = new HashSet<Geometry>();
        public IEnumerable<Geometry> Children { get => _Children; }

        public void AddChild(Geometry geometry)
        {
            // Null is ignored, and so is a shape that already has a parent; it must be removed
            // from that parent first.
            if (geometry is null || geometry.Parent != null)
            {
                return;
            }

            // confirmed succeeding so far
            _Children.Add(geometry);
            geometry._Parent = this;
            geometry.InheritedDirty = true;
        }

        public void RemoveChild(Geometry geometry)
        {
            if (!_Children.Contains(geometry))
            {
                return;
            }

            // confirmed succeeding so far
            _Children.Remove(geometry);
            geometry._Parent = null;
            // A detached shape draws with no inherited transform.
            geometry._InheritedTransform = Matrix.Identity;
        }

        public void PropagateDirty()
        {
            InheritedDirty = true;
            foreach (var child in _Children)
            {
                child.PropagateDirty();
            }
        }



        /// <summary>
        /// For internal usage. Recommended to use not Hide() but Parent.RemoveChild().
        /// </summary>
        internal bool IsDrawn { get; set; } = true;
    }
}
