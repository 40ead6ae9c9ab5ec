// Stands in for the maker's render engine (namespace FloodedRenderEngine.SceneItems): the camera,
// using the game's own transform, screen = (world - Position) * Zoom + ScreenCenter.
using System;
using Microsoft.Xna.Framework;

namespace FloodedRenderEngine.SceneItems
{
    public class Camera : SceneItem
    {
        public bool Enabled { get; set; }

        public Point ViewPortPosition { get; set; }

        public Point ViewPortSize { get; set; }

        public int ViewPortIndex { get; set; }

        /// <summary>
        /// Kept for callers; Zoom is not eased toward it, so the zoom the game sets stays.
        /// </summary>
        public Vector2 ZoomTarget { get; set; } = Vector2.One;

        public Vector2 Zoom { get; set; } = Vector2.One;

        public float PositionX
        {
            get { return Position.X; }
            set { Position = new Vector2(value, Position.Y); }
        }

        public float PositionY
        {
            get { return Position.Y; }
            set { Position = new Vector2(Position.X, value); }
        }

        /// <summary>
        /// The screen point that shows the camera position: the middle of the viewport.
        /// </summary>
        public Vector2 ScreenCenter
        {
            get { return new Vector2(ViewPortPosition.X, ViewPortPosition.Y) + new Vector2(ViewPortSize.X, ViewPortSize.Y) * 0.5f; }
        }

        /// <summary>
        /// The world size of one screen pixel.
        /// </summary>
        public Vector2 Scale
        {
            get { return Vector2.One / Zoom; }
        }

        internal Vector2 WorldToScreen(Vector2 world)
        {
            return (world - Position) * Zoom + ScreenCenter;
        }

        internal Vector2 ScreenToWorld(Vector2 screen)
        {
            return (screen - ScreenCenter) / Zoom + Position;
        }

        /// <summary>
        /// The world-to-screen transform, with the zoom multiplied by scale.
        /// </summary>
        public Matrix GetMatrix(Vector3 scale)
        {
            Vector2 center = ScreenCenter;
            return Matrix.CreateTranslation(-Position.X, -Position.Y, 0f)
                * Matrix.CreateScale(Zoom.X * scale.X, Zoom.Y * scale.Y, scale.Z)
                * Matrix.CreateTranslation(center.X, center.Y, 0f);
        }

        /// <summary>
        /// True when a circle in world space touches the part of the world the viewport shows.
        /// </summary>
        public bool OnScreen(Vector2 worldPosition, float radius)
        {
            Vector2 topLeft = ScreenToWorld(new Vector2(ViewPortPosition.X, ViewPortPosition.Y));
            Vector2 bottomRight = ScreenToWorld(new Vector2(ViewPortPosition.X + ViewPortSize.X, ViewPortPosition.Y + ViewPortSize.Y));
            float left = Math.Min(topLeft.X, bottomRight.X) - radius;
            float right = Math.Max(topLeft.X, bottomRight.X) + radius;
            float top = Math.Min(topLeft.Y, bottomRight.Y) - radius;
            float bottom = Math.Max(topLeft.Y, bottomRight.Y) + radius;
            return worldPosition.X >= left && worldPosition.X <= right && worldPosition.Y >= top && worldPosition.Y <= bottom;
        }
    }
}
