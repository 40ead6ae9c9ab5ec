/*
 * Shows one promotional banner texture inside a destination box, scaled to fit and centred, and
 * opens a store page through an Android view intent when clicked. LoadContent creates a private
 * content manager and fills the texture array that Draw indexes, so it must run before Draw.
 * Dispose clears the array and unloads that manager. The Width and Height setters change the box
 * that later draws use.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Android.Gms.Ads;
using FloodedRenderEngine.Helpers;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Telecom;

internal class InHouseAd : IDisposable
{
    #region Enumerators
    /// <summary>
    /// Enum values index the texture array, so s728x128 is slot 0.
    /// </summary>
    private enum inHouseAdSize
    {
        s728x128
    }

    #endregion Enumerators

    #region Member Variables

    public Vector2 Position;
    protected Texture2D[] inHouseAd;

    ThreadSafeContentManager content;
    private Game game;
    private float width;
    private float height;

    public float Width { set { width = value; } }
    public float Height { set { height = value; } }

    #endregion Member Variables

    #region Initialization

    public InHouseAd(Game _game, Rectangle _destRec)
    {
        game = _game;

        Position = new Vector2(_destRec.X, _destRec.Y);
        width = _destRec.Width;
        height = _destRec.Height;
    }

    #endregion Initialization

    #region Public Methods

    public void LoadContent()
    {
        // A separate manager lets Dispose unload this texture without touching other loaded
        // content.
        content = new ThreadSafeContentManager(game.Services, "Content");

        inHouseAd = new Texture2D[1];
        inHouseAd[(int)inHouseAdSize.s728x128] = content.Load<Texture2D>("Textures/tkara_ad_480x80");
    }

    public void Dispose()
    {
        if (inHouseAd != null)
        {
            for (int i = 0; i < inHouseAd.Length; i++)
                inHouseAd[i] = null;
        }
        inHouseAd = null;

        content.Unload();
        content.Dispose();
        content = null;
    }

    public void Clicked()
    {
        String url = "https://play.google.com/store/apps/details?id=com.minetix.tkarapuzzles";
        // ActionView lets the system choose which app handles the parsed URI.
        Game.Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
    }
    public void Update(float elapsedTime)
    { }

    public void Draw(SpriteBatch spriteBatch)
    {
        Texture2D textur = null;
        textur = inHouseAd[(int)inHouseAdSize.s728x128];

        if (textur != null && spriteBatch != null)
        {
            Rectangle _destRec = new Rectangle((int)Position.X, (int)Position.Y, (int)width, (int)height);
            // Width is capped at the texture width times DPIScale. Height then follows the
            // texture's aspect ratio and is capped by the box height.
            _destRec.Width = (int)Math.Min(width, textur.Width * GameSettings.Global.DPIScale);
            _destRec.Height = (int)Math.Min(height, _destRec.Width * ((float)textur.Height / (float)textur.Width));
            // Centres the image in the box. For example, a 600x200 box, a 480x80 texture and a
            // DPIScale of 1 give a 480x80 image at offset (60, 60).
            _destRec.X = (int)Position.X + (int)((width - _destRec.Width) * 0.5f);
            _destRec.Y = (int)Position.Y + (int)((height - _destRec.Height) * 0.5f);
            // Draw begins and ends its own batch, so call it outside any other Begin/End pair on
            // the same SpriteBatch.
            spriteBatch.Begin();
            spriteBatch.Draw(textur, _destRec, Color.White);
            spriteBatch.End();
        }
    }

    #endregion Public Methods
}
