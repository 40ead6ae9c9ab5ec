/*
 * Sets up the mobile full-screen ad screen as a non-popup with a minimum wait of 20 between
 * showings. It sizes the screen by the global menu scale and reports one in-house local ad, which
 * has no texture, title, link or click action.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using GameTimer = SharedClasses.GameTimer;
using SharedClasses;
using Arranger;

namespace Arranger
{
	internal class FullAdScreen : FullAdScreenBase
	{
		public FullAdScreen()
		{
			IsPopup = false;
			lastshowntime_minwait = 20;
		}
		protected override float loadingScale {
			get {
				return GameSettings.Global.MenuScale;
			}
		}
		protected override Texture2D inhouse_getlocaltexture(int _adindex)
		{
			// Returning null here, together with the null title and URL below, leaves the single
			// local ad with no content of its own.
			return null;
		}
		protected override bool inhouse_localadclickable(int _adindex)
		{
			return true;
		}
		protected override int inhouse_local_totalnrofads {
			get {
				return 1;
			}
		}
		protected override float inhouse_title_scale {
			get {
				return GameSettings.Global.MenuScale;
			}
		}

		protected override string inhouse_getlocaltitle(int _adindex)
		{ 
			return null;
		}
		protected override void inhouse_clicked(int _adindex)
		{
		}
		protected override string inhouse_url {
			get {
				return null; 
			}
		}
	}
}
