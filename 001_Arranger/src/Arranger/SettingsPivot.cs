/*
 * A pivot category that builds its menu items from its SettingCategory. Puzzles gets one
 * unlock-all toggle, Sound gets music and sound-effect toggles, and Display gets none. Each item's
 * Selected handler flips a value in GameSettings, and the volume toggles then reapply volumes.
 * Layout follows the mother screen's scroll direction, and Draw adds the category name above what
 * the base draws.
 */
using System;
using System.Linq;
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.IAPSystem;
using FloodedRenderEngine.Drawing;

namespace Arranger
{
    class SettingsPivot : PivotCategory
    {
        #region Enum

        /// <summary>
        /// Chooses which set of toggles LoadContent builds.
        /// </summary>
        public enum SettingCategory
        {
            Puzzles,
            Sound,
            Display,
        };
        #endregion

        #region Local vars

        /// <summary>
        /// Fixed at construction; LoadContent reads it each time it rebuilds the items.
        /// </summary>
        private SettingCategory settingsCategory;

        #endregion

        /// <summary>
        /// Initializes it.
        /// </summary>
        public SettingsPivot(string _name, PivotMenuScreen _motherScreen, SettingCategory _settingsCategory)
            : base(_name, _motherScreen)
        {
            settingsCategory = _settingsCategory;
        }

        /// <summary>
        /// Loads the menu items from the categories.
        /// </summary>
        public override void LoadContent(ContentManager _content)
        {
            // Cleared first so loading again does not add duplicate items.
            menuItems.Clear();

            SharedClasses.PivotMenuSystem.PivotMenuItem tempItem = null;

            switch (settingsCategory)
            {
                case SettingCategory.Puzzles:
                    // The unlock item uses the same icon for both states.
                    tempItem = new SettingsPivotItem(StringsBase.Get("btn_unlockpuzzles"), this, SettingsPivotItem.SettingsTypeEnum.unlockallpuzzles,
                        GameSettings.Global.MenuMaterial.GetTileByName("ico_done").SourceRectangle,
                        GameSettings.Global.MenuMaterial.GetTileByName("ico_done").SourceRectangle);
                    tempItem.Selected += new EventHandler<EventArgs>(unlockAll_Selected);
                    AddMenuItem(tempItem);
                    break;
                case SettingCategory.Sound:
                    // Music uses separate on and off icons; the item decides which to draw from
                    // musicVolume.
                    tempItem = new SettingsPivotItem(StringsBase.Get("settings_music"), this, SettingsPivotItem.SettingsTypeEnum.music,
                        GameSettings.Global.MenuMaterial.GetTileByName("btn_musicon").SourceRectangle,
                        GameSettings.Global.MenuMaterial.GetTileByName("btn_musicoff").SourceRectangle);
                    tempItem.Selected += new EventHandler<EventArgs>(music_Selected);
                    AddMenuItem(tempItem);

                    tempItem = new SettingsPivotItem(StringsBase.Get("settings_sfx"), this, SettingsPivotItem.SettingsTypeEnum.sfx,
                        GameSettings.Global.MenuMaterial.GetTileByName("btn_soundon").SourceRectangle,
                        GameSettings.Global.MenuMaterial.GetTileByName("btn_soundoff").SourceRectangle);
                    tempItem.Selected += new EventHandler<EventArgs>(sfx_Selected);
                    AddMenuItem(tempItem);
                    break;
                case SettingCategory.Display:
                    
                    // The Display category has no items.
                    break;
            }
            base.LoadContent(_content);
            
        }

        /// <summary>
        /// Each selection flips the flag; SettingsPivotItem reads it when drawing.
        /// </summary>
        void unlockAll_Selected(object sender, EventArgs e)
        {
            GameSettings.Global.UnlockAllPuzzles = !GameSettings.Global.UnlockAllPuzzles;
        }

        /// <summary>
        /// Any positive volume becomes 0 and 0 becomes 0.1, so a level such as 0.5 comes back as
        /// 0.1 after two toggles.
        /// </summary>
        void sfx_Selected(object sender, EventArgs e)
        {
            if (GameSettings.Global.sfxVolume > 0)
            {
                GameSettings.Global.sfxVolume = 0;
            }
            else
            {
                GameSettings.Global.sfxVolume = 0.1f;
            }
            // Applies the changed volume to playback.
            AudioManagerBase.setVolumes();
        }

        /// <summary>
        /// Same toggle as sound effects, but it turns back on at 0.4.
        /// </summary>
        void music_Selected(object sender, EventArgs e)
        {
            if (GameSettings.Global.musicVolume > 0)
            {
                GameSettings.Global.musicVolume = 0;
            }
            else
            {
                GameSettings.Global.musicVolume = 0.4f;
            }
            AudioManagerBase.setVolumes();
        }

        /// <summary>
        /// Flips whether tiles must be selected before moving and sets
        /// GameplayScreen.OpenHelpVideo.
        /// </summary>
        void moveSelected_Selected(object sender, EventArgs e)
        {
            GameSettings.Global.Controls_RequireTilesToBeSelected = !GameSettings.Global.Controls_RequireTilesToBeSelected;
            GameplayScreen.OpenHelpVideo = true;
        }

        public override void ResolutionChanged()
        {
            // Vertical scrolling lays items out in one column. Horizontal scrolling fills columns
            // top to bottom.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = PivotCategory.SortDirection.LeftToRight;
                maxColumns = 1;
            }
            else
            {
                sortDirection = PivotCategory.SortDirection.TopToBottom;
                // A landscape phone such as 1280x720 gets 2 rows; all other cases get 3.
                maxRows = (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y) ? 2 : 3;
            }

            base.ResolutionChanged();
        }

        #region Draw Method

        /// <summary>
        /// Draws the category's name at the specified position.
        /// </summary>
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            // The name is drawn after the base, offset (5, -32) scaled by MenuScale, so a
            // MenuScale of 2 places it at (10, -64) from the position, at 0.65 of MenuScale.
            base.Draw(_spriteBatch, _position, _selected);

            if (name != null)
            {
                DrawingManager.DrawOnHudLayer(font, name, _position + new Vector2(5, -32f) * GameSettings.Global.MenuScale, Color.White * alpha, 
                    0, Vector2.Zero, GameSettings.Global.MenuScale * 0.65f, SpriteEffects.None, 0, 1);
            }
        }

        #endregion
    }
}
