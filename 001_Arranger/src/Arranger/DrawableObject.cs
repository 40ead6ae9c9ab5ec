/*
 * Wraps a single DrawRequest holding texture, position, pivot, tint, scale and rotation, and
 * exposes those through properties that read and write the request directly. Update moves the
 * position by Velocity, or by ScrollSpeed when Velocity is zero, wrapping X back to zero after one
 * source-rectangle width. Draw submits the request to its layer and, while scrolling horizontally,
 * submits a second copy one width away so the strip appears to loop without a gap.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
//
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

namespace Arranger
{
    class DrawableObject
    {
        // Drawing Values
        protected DrawRequest drawRequest;
        protected int layer;
        protected DrawingBlendingType blendingType;

        // Movement Values
        public Vector2 Velocity;
        public Vector2 ScrollSpeed;

        #region Public Properties

        public Vector2 Position
        {
            get
            {
                return drawRequest.position;
            }
            set { drawRequest.position = value; }
        }

        public Vector2 ScaleRatio
        {
            get
            {
                return drawRequest.scaleRatio;
            }
            set { drawRequest.scaleRatio = value; }
        }

        public bool IgnoreCamera
        {
            get
            {
                return drawRequest.IgnoreCamera;
            }
            set { drawRequest.IgnoreCamera = value; }
        }

        public Color TintColor
        {
            get
            {
                return drawRequest.tint;
            }
            set { drawRequest.tint = value; }
        }

        public float Rotation
        {
            get
            {
                return drawRequest.rotation;
            }
            set { drawRequest.rotation = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Defaults to a centred relative pivot (0.5, 0.5), camera ignored and zero scroll speed.
        /// </summary>
        public DrawableObject(Texture2D texture, Vector2 _position, int _layer, DrawingBlendingType _blendingType)
            : this(texture, _position, new Vector2(0.5f, 0.5f), true, true, Vector2.Zero, _layer, _blendingType)
        { }

        public DrawableObject(Texture2D texture, Vector2 _position, bool _ignoreCamera,  int _layer, DrawingBlendingType _blendingType)
            : this(texture, _position, new Vector2(0.5f, 0.5f), true, _ignoreCamera, Vector2.Zero, _layer, _blendingType)
        { }

        /// <summary>
        /// The new Vector2() here is a zero scroll speed, so this object never draws the looping
        /// second copy.
        /// </summary>
        public DrawableObject(Texture2D texture, Vector2 _position, Vector2 _pivot, bool _isPivotRelative, int _layer, DrawingBlendingType _blendingType)
            : this(texture, _position, _pivot, _isPivotRelative, true, new Vector2(), _layer, _blendingType)
        { }

        /// <summary>
        /// Tint starts white, scale at 1 and rotation at 0. The sourceRectangle is not set here,
        /// but Update and Draw read sourceRectangle.Value whenever ScrollSpeed.X is non-zero, so a
        /// scrolling object needs it assigned before it is updated or drawn.
        /// </summary>
        public DrawableObject(Texture2D texture, Vector2 _position, Vector2 _pivot, bool _isPivotRelative, bool _ignoreCamera, Vector2 _scrollSpeed, int _layer, DrawingBlendingType _blendingType)
        {
            layer = _layer;
            blendingType = _blendingType;

            ScrollSpeed = _scrollSpeed;

            drawRequest = new DrawRequest();
            drawRequest.texture = texture;

            drawRequest.pivot = _pivot;
            drawRequest.isPivotRelative = _isPivotRelative;

            drawRequest.tint = Color.White;
            drawRequest.scaleRatio = new Vector2(1f);
            drawRequest.rotation = 0f;

            drawRequest.position = _position;

            drawRequest.IgnoreCamera = _ignoreCamera;

        }
        
        #endregion

        #region Methods

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public virtual void Update(float elapsedTime)
        {
            // Velocity takes priority: when it is non-zero, ScrollSpeed is ignored for that frame
            // and no wrapping happens.
            if (Velocity.Length() > 0)
            {
                drawRequest.position += Velocity * elapsedTime;
                return;
            }

            if (ScrollSpeed.Length() > 0)
            {
                drawRequest.position += ScrollSpeed * elapsedTime;

                // Wrap example with width 800: at speed +100, X reaching 800 resets to 0; at a
                // negative speed, X reaching -800 resets to 0. Only X wraps, and Y keeps
                // accumulating.
                if (ScrollSpeed.X > 0 && drawRequest.position.X >= drawRequest.sourceRectangle.Value.Width)
                {
                    this.drawRequest.position.X = 0;
                    return;
                }
                if (ScrollSpeed.X < 0 && drawRequest.position.X <= -drawRequest.sourceRectangle.Value.Width)
                {
                    this.drawRequest.position.X = 0;
                    return;
                }
            }
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public virtual void Draw(float elapsedTime)
        {
            DrawingManager.DrawOnLayer(drawRequest, layer, blendingType);

            // Make it loop
            if (ScrollSpeed.X != 0)
            {
                // Saves the real position, because the second draw temporarily shifts the same
                // request object.
                Vector2 mainPosition = this.drawRequest.position;

                // Roll it right
                
                if (ScrollSpeed.X > 0)
                {
                    // When moving right, the copy sits one width to the left to fill the gap
                    // opened behind the first image. For example, X 300 with width 800 draws the
                    // copy at -500.
                    this.drawRequest.position = new Vector2(drawRequest.position.X - drawRequest.sourceRectangle.Value.Width, drawRequest.position.Y);
                }
                else if(ScrollSpeed.X < 0)
                {
                    this.drawRequest.position = new Vector2(drawRequest.position.X + drawRequest.sourceRectangle.Value.Width, drawRequest.position.Y);
                }

                DrawingManager.DrawOnLayer(drawRequest, layer, blendingType);
                // Restores the real position so the next Update continues from it rather than from
                // the copy's offset.
                this.drawRequest.position = mainPosition;
            }
        }
        #endregion


    }
}
