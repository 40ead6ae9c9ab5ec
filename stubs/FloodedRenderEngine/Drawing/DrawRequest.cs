// Stands in for the maker's render engine (namespace FloodedRenderEngine.Drawing): a draw request,
// a plain record of what to draw, and the names that go with it.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine.Drawing
{
    public enum DrawingBlendingType
    {
        Normal,
        AlphaBlend,
        Alpha,
        Additive,
        PreMultiplied,
        Alphamapping
    }

    /// <summary>
    /// Begin starts drawing the requests that follow with the request's effect; End stops it.
    /// </summary>
    public enum EffectRequestType
    {
        None,
        Begin,
        End
    }

    /// <summary>
    /// Layer numbers: a higher number is further back.
    /// </summary>
    public static class DrawingLayers
    {
        public const int HUD = 1;
        public const int GameBackground = 10;
    }

    public class DrawRequest
    {
        public Texture2D texture;
        public SpriteFont font;
        public string text;
        public Vector2 position;
        public bool IgnoreCamera;
        public Rectangle? sourceRectangle;
        public float rotation;
        public Vector2 scaleRatio = Vector2.One;
        /// <summary>
        /// The origin: a fraction of the source size when isPivotRelative, else source pixels.
        /// </summary>
        public Vector2 pivot;
        public bool isPivotRelative;
        public Color tint = Color.White;
        public bool flipHorizontally;
        public bool flipVertically;
        public Effect effect;
        public EffectRequestType effectRequestType;
        public EffectParameter effectParameter;
        public object effectParameterValue;

        public DrawRequest()
        {
        }

        public DrawRequest(Texture2D texture, Vector2 position, bool ignoreCamera, Rectangle? sourceRectangle, float rotation,
            Vector2 scaleRatio, Vector2 pivot, bool isPivotRelative, Color tint, bool flipHorizontally = false, bool flipVertically = false,
            object tag = null, Effect effect = null, EffectRequestType effectRequestType = EffectRequestType.None, bool effectRequest = false)
        {
            this.texture = texture;
            this.position = position;
            this.IgnoreCamera = ignoreCamera;
            this.sourceRectangle = sourceRectangle;
            this.rotation = rotation;
            this.scaleRatio = scaleRatio;
            this.pivot = pivot;
            this.isPivotRelative = isPivotRelative;
            this.tint = tint;
            this.flipHorizontally = flipHorizontally;
            this.flipVertically = flipVertically;
            this.effect = effect;
            this.effectRequestType = effectRequestType;
        }

        public DrawRequest(SpriteFont font, string text, Vector2 position, Vector2 pivot, bool isPivotRelative, bool ignoreCamera,
            float rotation, Vector2 scaleRatio, Color tint)
        {
            this.font = font;
            this.text = text;
            this.position = position;
            this.pivot = pivot;
            this.isPivotRelative = isPivotRelative;
            this.IgnoreCamera = ignoreCamera;
            this.rotation = rotation;
            this.scaleRatio = scaleRatio;
            this.tint = tint;
        }
    }
}
