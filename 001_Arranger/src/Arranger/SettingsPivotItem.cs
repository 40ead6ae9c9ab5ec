/*
 * A menu tile that draws an on/off icon and a localized on/off label for one setting. Each Draw
 * reads the setting's current value from GameSettings to choose the icon and colour. The label is
 * rebuilt and measured only when the on state changes.
 */
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

namespace Arranger
{
    class SettingsPivotItem : Arranger.PivotMenuSystem.APivotMenuItem
    {
        /// <summary>
        /// Either icon may be null; it then becomes Rectangle.Empty and is not drawn.
        /// </summary>
        Rectangle? ico_on_srcRec;
        Rectangle? ico_off_srcRec;

        SettingsTypeEnum settingsType;

        public SettingsPivotItem(string _name, PivotCategory _motherPivot, SettingsTypeEnum _settingsType, Rectangle? _ico_on_srcRec, Rectangle? _ico_off_srcRec)
            : base(_name, _motherPivot, null, GameSettings.Global.MenuMaterial.GetTileByName("menuitem_long").SourceRectangle)
        {
            settingsType = _settingsType;

            ico_on_srcRec = _ico_on_srcRec;
            ico_off_srcRec = _ico_off_srcRec;
        }

        public enum SettingsTypeEnum
        {
            unlockallpuzzles, requireselecttile, sfx, music, fullscreen
        };

        /// <summary>
        /// last_on, onoff_string and onoff_string_pivot cache the label so MeasureString is not
        /// called every frame.
        /// </summary>
        private bool last_on;
        private string onoff_string;
        private Vector2 onoff_string_pivot;

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);

            Color color = Color.White * _alpha;
            
            Rectangle onoff_source;

            bool on = false;

            // && binds tighter than ||, so each line is its own setting test. The unlock-all item
            // counts as on while UnlockAllPuzzles is false.
            if (settingsType == SettingsTypeEnum.unlockallpuzzles && !GameSettings.Global.UnlockAllPuzzles
                || settingsType == SettingsTypeEnum.requireselecttile && GameSettings.Global.Controls_RequireTilesToBeSelected
                || settingsType == SettingsTypeEnum.sfx && GameSettings.Global.sfxVolume > 0
                || settingsType == SettingsTypeEnum.music && GameSettings.Global.musicVolume > 0)
            {
                onoff_source = ico_on_srcRec.HasValue ? ico_on_srcRec.Value : Rectangle.Empty;
                on = true;
            }
            else
            {
                // Fullscreen is never on; it shows the off icon at full colour, while other off
                // states are dimmed to 40% black.
                if (settingsType == SettingsTypeEnum.fullscreen)
                {
                    onoff_source = ico_off_srcRec.HasValue ? ico_off_srcRec.Value : Rectangle.Empty;
                    on = false;
                }
                else
                {
                    onoff_source = ico_off_srcRec.HasValue ? ico_off_srcRec.Value : Rectangle.Empty;
                    color = Color.Black * 0.4f * _alpha;
                }
            }

            float scale = GameSettings.Global.MenuScale;

            // A zero width, such as from a missing icon, skips the icon.
            if (onoff_source.Width > 0)
            {
                // The icon is centred at half the tile width and 40% of its height, scaled by
                // MenuScale.
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture,
                _position + new Vector2(backSourceRectangle.Width *0.5f, backSourceRectangle.Height * 0.4f) * scale,
                onoff_source, color, 0f,
                new Vector2(onoff_source.Width * 0.5f, onoff_source.Height * 0.5f),
                scale, SpriteEffects.None, 0, 1);
            }

            if (onoff_string == null || last_on != on)
            {
                onoff_string = on ? StringsBase.Get("settings_on") : StringsBase.Get("settings_off");

                // The full text size is used as the origin, so the label is right-aligned with its
                // bottom-right corner at the draw position.
                onoff_string_pivot = motherPivot.MotherScreen.ScreenManager.Font.MeasureString(onoff_string);

                last_on = on;
            }

            if (onoff_string != null)
            {
                // The label ends at the tile width minus the shared text offset, scaled by
                // MenuScale.
                DrawingManager.DrawOnHudLayer(motherPivot.MotherScreen.ScreenManager.Font, onoff_string, _position + new Vector2((backSourceRectangle.Width - PivotCategory.tileTextOffset.X)*scale, textOffset.Y), Color.White * _alpha,
                                              0f, onoff_string_pivot, nameScale, SpriteEffects.None, 0, 1);

            }
        }
    }

}
