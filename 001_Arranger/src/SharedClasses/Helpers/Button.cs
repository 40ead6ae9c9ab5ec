/*
 * A HUD button whose touch rectangle doubles as its drawing rectangle. It is drawn either as a
 * texture region or as a filled rectangle with an optional border, with its title centred on top.
 * Scale multiplies the unscaled size, touch area and font scale together. TouchDown selects the
 * pressed colours and is cleared by every Draw call, so the caller must set it each frame before
 * drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

namespace SharedClasses.Helpers
{
  class Button
  {
    /// <summary>
    /// Read by Draw to pick the touch colours, then reset to false there.
    /// </summary>
    public bool TouchDown;
    /// <summary>
    /// Screen rectangle used both for drawing and as TouchArea. Its size is orgTouchAreaSize times
    /// scale, truncated to int.
    /// </summary>
    Rectangle touchArea;
    Point orgTouchAreaSize;
    int borderWidth;
    Color borderColor;
    Color fillColor, touchFillColor;
    Color titleColor, touchTitleColor;
    string title;
    Vector2 titleOrigin;
    SpriteFont font;
    Vector2 position;
    /// <summary>
    /// size is scaled and returned by Size; orgSize keeps the unscaled value that Scale multiplies.
    /// </summary>
    Vector2 size, orgSize;
    /// <summary>
    /// orgFontScale is the unscaled base; fontScale is the value Draw uses, recomputed by Scale.
    /// </summary>
    float fontScale, orgFontScale;
    float scale;
    Texture2D backTexture;
    Rectangle backSourceRectangle;

    public Rectangle TouchArea => touchArea;
    /// <summary>
    /// The centring origin is half the measured string. It is recomputed only for a non-null title.
    /// A null title keeps the old origin, but Draw skips the title anyway.
    /// </summary>
    public string Title { set {title = value; if (title != null) titleOrigin = font.MeasureString(title) * 0.5f;} }
    public Vector2 Position {
      get {
        return position;
      }
      set {
        // Only the touch area's X and Y follow the position, truncated, so (10.7, 20.2) gives (10,
        // 20).
        if (value != position) {
          position = value;
          touchArea.X = (int)position.X; touchArea.Y = (int)position.Y;
        }
      }
    }
    public Vector2 Size { 
      get { return size; }
      // Sizes are scaled immediately. For example, value (200, 50) at scale 1.5 gives size (300,
      // 75) and a 300x75 touch area. Fractions are dropped before scaling, so 200.9 counts as 200.
      set { 
        orgSize = value;
        size = orgSize * scale;
        orgTouchAreaSize = new Point((int)value.X, (int)value.Y);
        touchArea.Width = (int)(orgTouchAreaSize.X * scale); touchArea.Height = (int)(orgTouchAreaSize.Y * scale);
      } 
    }
    public float FontScale
    {
      // Stores the base without applying the current scale. Set it before Scale, or fontScale
      // stays unscaled until Scale changes again.
      set
      {
        fontScale = value;
        orgFontScale = value;
      }
    }
    public float Scale 
    { 
      get
      {
        return scale;
      }
      set 
      {
        // Nothing is recomputed if the value is unchanged. At scale 2 with orgFontScale 0.8 and
        // orgSize (100, 40), fontScale becomes 1.6, size becomes (200, 80) and the touch area
        // 200x80.
        if (scale != value)
        {
          scale = value;
          fontScale = orgFontScale * scale;
          size = orgSize * scale;
          touchArea.Width = (int)(orgTouchAreaSize.X * scale);
          touchArea.Height = (int)(orgTouchAreaSize.Y * scale);
        }
      } 
    }

    /// <summary>
    /// Textured button sized from the source rectangle, with white fills so the texture is not
    /// tinted. Like every constructor, it parks the button at -5000 until Position is set.
    /// </summary>
    public Button(string _title, InputState.InputActionName_digital _action, Texture2D _backTexture, Rectangle _backSourceRectangle, Color _textColor, Color _touchTextColor, SpriteFont _font)
    {
      title = _title;
      if (title != null)
        titleOrigin = _font.MeasureString(title) * 0.5f;
      scale = 1f;
      backTexture = _backTexture;
      backSourceRectangle = _backSourceRectangle;
      int width = _backSourceRectangle.Width, height = _backSourceRectangle.Height;
      touchArea = new Rectangle(-5000, -5000, width, height);
      orgTouchAreaSize = new Point(width, height);
      position = new Vector2(-5000);
      size = new Vector2(width, height);
      orgSize = size;
      fillColor = Color.White;
      touchFillColor = Color.White;
      titleColor = _textColor;
      touchTitleColor = _touchTextColor;
      font = _font;
      FontScale = 0.8f;
    }
    /// <summary>
    /// scale is set to 1 and FontScale to 0.8 before Scale is applied, so the setter sees a change
    /// and fontScale ends at 0.8 times _scale. With _scale 1 nothing needs recomputing.
    /// </summary>
    public Button(string _title, InputState.InputActionName_digital _action, Texture2D _backTexture, Rectangle _backSourceRectangle,
        float _scale, Color _textColor, Color _touchTextColor, SpriteFont _font)
    {
      title = _title;
      if (title != null)
        titleOrigin = _font.MeasureString(title) * 0.5f;
      scale = 1f;
      backTexture = _backTexture;
      backSourceRectangle = _backSourceRectangle;
      int width = _backSourceRectangle.Width, height = _backSourceRectangle.Height;
      touchArea = new Rectangle(-5000, -5000, width, height);
      orgTouchAreaSize = new Point(width, height);
      position = new Vector2(-5000);
      size = new Vector2(width, height);
      orgSize = size;
      fillColor = Color.White;
      touchFillColor = Color.White;
      titleColor = _textColor;
      touchTitleColor = _touchTextColor;
      font = _font;
      FontScale = 0.8f;
      Scale = _scale;
    }
    /// <summary>
    /// Passes a null texture, so Draw takes the filled-rectangle path.
    /// </summary>
    public Button(string _title, InputState.InputActionName_digital _action, int _width, int _height, int _borderWidth, Color _borderColor, Color _fillColor, Color _touchFillColor,
        Color _textColor, Color _touchTextColor, SpriteFont _font) : this(_title, _action, null, Rectangle.Empty, _width, _height, _borderWidth, _borderColor, _fillColor, _touchFillColor, _textColor, _touchTextColor, _font)
    {}
    /// <summary>
    /// Textured button with an explicit size, no border and a white fill.
    /// </summary>
    public Button(string _title, InputState.InputActionName_digital _action, Texture2D _backTexture, Rectangle _backSourceRectangle, int _width, int _height, Color _touchFillColor,
      Color _textColor, Color _touchTextColor, SpriteFont _font) : this(_title, _action, _backTexture, _backSourceRectangle, _width, _height, 0, Color.White, Color.White, _touchFillColor, _textColor, _touchTextColor, _font)
    { }
    /// <summary>
    /// Size comes from _width and _height, not from the source rectangle.
    /// </summary>
    public Button(string _title, InputState.InputActionName_digital _action, Texture2D _backTexture, Rectangle _backSourceRectangle, int _width, int _height, int _borderWidth, Color _borderColor, Color _fillColor, Color _touchFillColor,
        Color _textColor, Color _touchTextColor, SpriteFont _font)
    {
      scale = 1;
      title = _title;
      if (title != null)
        titleOrigin = _font.MeasureString(title) * 0.5f;
      touchArea = new Rectangle(-5000, -5000, _width, _height);
      orgTouchAreaSize = new Point(_width, _height);
      position = new Vector2(-5000);
      size = new Vector2(_width, _height);
      orgSize = size;
      borderWidth = _borderWidth;
      borderColor = _borderColor;
      fillColor = _fillColor;
      touchFillColor = _touchFillColor;
      titleColor = _textColor;
      touchTitleColor = _touchTextColor;
      backTexture = _backTexture;
      backSourceRectangle = _backSourceRectangle;
      font = _font;
      FontScale = 0.8f;
    }
    /// <summary>
    /// Untextured button whose title is black whether touched or not.
    /// </summary>
    public Button(string _title, InputState.InputActionName_digital _action, int _width, int _height, int _borderWidth, Color _borderColor, Color _fillColor, Color _touchFillColor, SpriteFont _font)
    {
      scale = 1;
      title = _title;
      if (title != null)
        titleOrigin = _font.MeasureString(title) * 0.5f;
      touchArea = new Rectangle(-5000, -5000, _width, _height);
      orgTouchAreaSize = new Point(_width, _height);
      position = new Vector2(-5000);
      size = new Vector2(_width, _height);
      orgSize = size;
      borderWidth = _borderWidth;
      borderColor = _borderColor;
      fillColor = _fillColor;
      touchFillColor = _touchFillColor;
      titleColor = Color.Black;
      touchTitleColor = Color.Black;
      font = _font;
      FontScale = 0.8f;
    }

    /// <summary>
    /// alpha multiplies every colour, fading the whole button.
    /// </summary>
    public void Draw(float alpha)
    {
      if (backTexture != null)
      {
        DrawingManager.DrawOnHudLayer(backTexture, touchArea, backSourceRectangle,
          TouchDown ? touchFillColor * alpha : fillColor * alpha);
      }
      else
      {
        // The border is a larger rectangle drawn first and covered by the fill. With border 2 and
        // touch area (10, 10, 100, 40) it is (8, 8, 104, 44).
        if (borderWidth > 0 && borderColor.A != 0)
          DrawingManager.DrawFilledRectangle(1, new Rectangle(TouchArea.X - borderWidth, TouchArea.Y - borderWidth, TouchArea.Width + borderWidth * 2, TouchArea.Height + borderWidth * 2),
          borderColor * alpha, true);
        // The fill is drawn only when the colour for the current state is not fully transparent.
        if ((TouchDown && touchFillColor.A != 0) || (!TouchDown && fillColor.A != 0))
          DrawingManager.DrawFilledRectangle(1, TouchArea, TouchDown ? touchFillColor * alpha : fillColor * alpha, true);
      }
      // Centre of the touch area, for example (100, 30) for (0, 0, 200, 60), combined with the
      // half-size origin.
      if (title != null)
        DrawingManager.DrawOnHudLayer(font, title, new Vector2(TouchArea.X + TouchArea.Width * 0.5f, TouchArea.Y + TouchArea.Height * 0.5f),
        TouchDown ? touchTitleColor * alpha : titleColor * alpha, 0, titleOrigin, fontScale);
      // Clears the pressed state so it lasts only one frame unless set again.
      TouchDown = false;
    }
  }
}
