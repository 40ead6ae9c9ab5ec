/*
 * Shows one leaderboard for a puzzle, picked by scope and by whether it is a rivals board, inside
 * a pivot menu. The constructor subscribes to the shared services' completion event and sends a
 * request for up to 10 scores. The handler fills sblist and sets the title from whichever result
 * matches this pivot, falling back to stored local scores on the primary board. Draw renders the
 * panel, the title and the rows, and asks again for scores once a screen stacked on top has
 * closed. Several methods set the global MenuScale while they work and put the old value back
 * afterwards, since other menu code reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine.TileEngine;
using SharedClasses;
using MexondGamesServices.MexondGamesServiceReference;
using MexondGamesServices;
using FloodedRenderEngine.Drawing;

namespace Arranger.PivotMenuSystem
{
    class LeaderboardPivot : PivotCategory
    {
        /// <summary>
        /// Rows in display order; each has a position string, a user name, points and optional
        /// data.
        /// </summary>
        List<ScoreboardEntry> sblist = new List<ScoreboardEntry>();
        PuzzleListItem puzzleListItem;
        /// <summary>
        /// Set while a screen sits on top of the menu; once the stack is back to two screens, Draw
        /// fetches the board again.
        /// </summary>
        bool NeedRefresh;
        bool isRivals;
        bool primaryBoard;
        MexondGamesServices.MexondGamesServiceReference.LeaderboardScope scope;
        /// <summary>
        /// Source rectangle of the "blank" menu tile, stretched to draw the highlight bar, the
        /// divider lines and the data marker.
        /// </summary>
        Rectangle blankRectangle;
        /// <summary>
        /// The base gets a null name, and the title is only set when scores arrive. Until then Draw
        /// gives this pivot zero width.
        /// </summary>
        public LeaderboardPivot(PuzzleListItem _puzzleListItem, bool _primaryBoard, MexondGamesServices.MexondGamesServiceReference.LeaderboardScope _scope, bool _rivals, PivotMenuScreenBase _motherScreen):base( null,  _motherScreen)
        {
            primaryBoard = _primaryBoard;
                isRivals = _rivals;
                scope = _scope;
                puzzleListItem = _puzzleListItem;
                // The handler is attached before the request goes out. Every leaderboard pivot
                // listens to the same event, so the handler has to filter the results it receives.
                GameSettings.Global.GlobalServices.GetLeaderboardCompletedEvent += new LeaderboardScoresEventHandler(GlobalServices_GetLeaderboardCompletedEvent);
                
                GetLeaderboard();
                NeedRefresh = false;

        }


        public override void LoadContent(ContentManager _content)
        {

            blankRectangle = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
            base.LoadContent(_content);
        }

        public override void UnloadContent()
        {
            // A new delegate for the same target and method compares equal, so this detaches the
            // handler added in the constructor.
            GameSettings.Global.GlobalServices.GetLeaderboardCompletedEvent -= new LeaderboardScoresEventHandler(GlobalServices_GetLeaderboardCompletedEvent);
            base.UnloadContent();
        }

        public override void HandleInput(InputState _input, Vector2 _position)
        {

            base.HandleInput(_input, _position);
        }

        public override void ResolutionChanged()
        {
            // For vertical scrolling the base layout runs with a scale capped to the screen width.
            // The global value is then restored so other pivots keep the original.
            float oldscale = GameSettings.Global.MenuScale;
                if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
                {
                    GameSettings.Global.MenuScale = Math.Min(GameSettings.Global.MenuScale,(float)GameSettings.Global.screenResolution.X / ArrangerGame.screenManager.BackWidth);
                }
            base.ResolutionChanged();
            GameSettings.Global.MenuScale = oldscale;
        }



        private void GetLeaderboard()
        {
            // The same cap that Draw applies again with shownmax.
            int shortSBSize = 10;

            // A rivals request needs a signed-in user; otherwise the non-rivals overload is
            // called.
            if (isRivals && GameSettings.Global.OnlineUser != null)
            {
                GameSettings.Global.GlobalServices.GetLeaderboard(puzzleListItem.LeaderboardID, scope, GameSettings.Global.OnlineUser.UserName, GameSettings.Global.OnlineUserID, shortSBSize);
            }
            else
            {
                GameSettings.Global.GlobalServices.GetLeaderboard(puzzleListItem.LeaderboardID, scope,  0, shortSBSize);                
            }
        }

        private void GlobalServices_GetLeaderboardCompletedEvent(object sender, LeaderboardScoresEventArgs e)
        {

            // A pivot that still has no title starts from alpha 0.
            if ( name == null)
            {
                this.alpha = 0;
            }
            // A null result means no online board came back, so only the primary board shows the
            // local scores in their place, unless it already shows online ones: a null result
            // names no board, and may answer another pivot's request.
            if (e == null || e.leaderboardScores == null)
            {
                if (primaryBoard && (sblist.Count == 0 || name == SharedClasses.StringsBase.Get("leaderboard_tit_local")) && GameSettings.Global.LocalScores.ContainsKey(puzzleListItem.Name) && GameSettings.Global.LocalScores[puzzleListItem.Name] != null)
                {
                    // Local scores are renumbered 1, 2, 3… in stored order, and each name is
                    // passed through ToDrawableString before display.
                    sblist.Clear();
                    List<ScoreboardEntry> _list = GameSettings.Global.LocalScores[puzzleListItem.Name];

                    int c = 1;
                    foreach (ScoreboardEntry sb in _list)
                    {
                        string positionString = c.ToString();
                        sblist.Add(new ScoreboardEntry() { positionstring = positionString, points=sb.points,username=GameSettings.Global.ToDrawableString(sb.username)});
                        c++;
                    }
                    name = SharedClasses.StringsBase.Get("leaderboard_tit_local");
                }
                else
                {
                    if (sblist.Count == 0)
                    {
                        // No online or local rows to show, so the title is cleared and the pivot
                        // collapses to zero width. The early return leaves alpha as set above.
                        name = null;
                        Width = 0f;
                        return;
                    }
                }

            }
            else if (e.leaderboardScores.LeaderboardScope == scope && e.leaderboardScores.Rivals == isRivals)
            {
                if (isRivals)
                {
                    name = SharedClasses.StringsBase.Get("leaderboard_tit_rivals");
                }
                else
                {
                    if (scope == LeaderboardScope.Overall)
                    {
                        name = SharedClasses.StringsBase.Get("leaderboard_tit_overall");
                    }
                    else if (scope == LeaderboardScope.Weekly)
                    {
                        name = SharedClasses.StringsBase.Get("leaderboard_tit_weekly");
                    }
                    else if (scope == LeaderboardScope.Daily || scope == LeaderboardScope.DayUserWorldWide)
                    {
                        name = SharedClasses.StringsBase.Get("leaderboard_tit_daily");
                    }
                    else if (scope == LeaderboardScope.Yesterday)
                    {
                        name = SharedClasses.StringsBase.Get("leaderboard_tit_yesterday");
                    }
                }
                sblist.Clear();

                int c = 1;
                for (int i = 0; i < e.leaderboardScores.Scores.Length; i++)
                {
                    // Rivals rows use the server's rank, since that board need not start at first
                    // place. The other boards number their rows from 1.
                    string positionString = "";
                    if (isRivals)
                    {
                        positionString = e.leaderboardScores.Scores[i].Rank.ToString();
                    }
                    else
                    {
                        positionString = c.ToString();
                    }

                    ScoreboardEntry sbe = new ScoreboardEntry(e.leaderboardScores.Scores[i]);

                    // After this check data is either a nonzero integer string or empty. Draw
                    // shows the green marker only for non-empty data, so "0" and "abc" both become
                    // "" and "1234" stays.
                    Int32 dataInt = -1;
                    // if the score is used as a time, check if it has a valid value, no use showing an empty time score 
                    if (Int32.TryParse(sbe.data, out dataInt))
                    {
                        if (dataInt == 0)
                        {
                            sbe.data = "";
                        }
                    }
                    else 
                    {
                        sbe.data = "";
                    }

                    sbe.positionstring = positionString;
                    sblist.Add(sbe);
                    c++;
                }
            }
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {

            // Secondary boards that loaded with no scores collapse to zero width and draw nothing,
            // but a screen on top still marks them to be fetched again, as below.
            if (this.contentLoaded && !NeedRefresh && !primaryBoard && sblist.Count == 0)
            {
                this.Width = 0;
                // More than two screens means something is open above the menu, so the board is
                // marked to be fetched again when it returns.
                if (ArrangerGame.screenManager.NrOfScreens() > 2)
                    NeedRefresh = true;
                return;
            }
            float oldscale = GameSettings.Global.MenuScale;
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                GameSettings.Global.MenuScale = Math.Min(GameSettings.Global.MenuScale, (float)GameSettings.Global.screenResolution.X / ArrangerGame.screenManager.BackWidth);
                // Moves the panel left by half the gap between its scaled width and two item
                // columns at the old scale, which centers it over the item area.
                _position.X = _position.X-((ArrangerGame.screenManager.BackWidth * GameSettings.Global.MenuScale - (menuItemSize.X + menuItemSpacing.X) * 2 * oldscale) * 0.5f);
            }
            base.Draw(_spriteBatch, _position, _selected);
            // Width stays 0 unless a title exists, so an untitled board takes no space in the
            // pivot strip.
            this.Width = 0;
            Color tintColor = Color.White * this.alpha;
            if (!contentLoaded)
            {
                // This early return must also put back the global scale set above.
                GameSettings.Global.MenuScale = oldscale;
                return;
            }
            if (name != null)
            {
                if (drawTitle)
                {
                    _position.Y = _position.Y + PivotCategory.titleHeight * GameSettings.Global.MenuScale;

                }
                // A phone in landscape gets a cropped 324×154 background, and shownmax drops to 6
                // rows below to fit it.
                if (GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y && GameSettings.Global.IsPhone)
                {
                    int sourceWidth = 324;
                    int sourceHeight = 154;
                    ArrangerGame.screenManager.DrawBigBackSplit(1, _position, GameSettings.Global.MenuScale, tintColor, false, false, sourceWidth, sourceHeight);
                }
                else
                {
                    ArrangerGame.screenManager.DrawBigBack(1, _position, GameSettings.Global.MenuScale, tintColor, false, false);
                }
                if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
                {
                    this.Width = ArrangerGame.screenManager.BackHeight * GameSettings.Global.MenuScale;
                }
                else
                {
                    this.Width = ArrangerGame.screenManager.BackWidth * GameSettings.Global.MenuScale;
                }

                Color _textColor = titleColor * this.alpha;
                float _textScale = 0.6f * GameSettings.Global.MenuScale;
                Vector2 _scoreboardEntrySize = new Vector2(265, 40) * GameSettings.Global.MenuScale;
                Vector2 _drawStringpos = _position;
                DrawingManager.DrawOnHudLayer(font, name, _position + (new Vector2(30, 18) * GameSettings.Global.MenuScale), titleColor * this.alpha , 0, Vector2.Zero, _textScale, SpriteEffects.None, 0f);

                _drawStringpos.Y = _drawStringpos.Y + 75 * GameSettings.Global.MenuScale;
                int shownmax = Math.Min(10, sblist.Count);
                if (GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y && GameSettings.Global.IsPhone)
                {
                    shownmax = Math.Min(6, sblist.Count);
                }
                for (int i = 0; i < shownmax; i++)
                {
                    ScoreboardEntry sbe = sblist[i];
                    if (sbe != null && sbe.username != null)
                    {
                        // Highlights the signed-in user's own row with a half-transparent gray
                        // bar.
                        if (GameSettings.Global.OnlineUser != null && sbe.username == GameSettings.Global.OnlineUser.UserName)
                        {
                            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, new Rectangle((int)(_position.X + 17 * GameSettings.Global.MenuScale), (int)(_drawStringpos.Y - 6f * GameSettings.Global.MenuScale), (int)(ArrangerGame.screenManager.BackWidth * GameSettings.Global.MenuScale - 34f * GameSettings.Global.MenuScale), (int)(_scoreboardEntrySize.Y - 2)), blankRectangle, Color.Gray * this.alpha * 0.5f);
                        }
                        // Draws a 2-pixel divider above every row except the first.
                        if (i > 0)
                        {
                            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, new Rectangle((int)(_position.X + 26 * GameSettings.Global.MenuScale), (int)(_drawStringpos.Y - 8f * GameSettings.Global.MenuScale), (int)(ArrangerGame.screenManager.BackWidth * GameSettings.Global.MenuScale - 52f * GameSettings.Global.MenuScale), 2), blankRectangle, Color.White * this.alpha * 0.7f);

                        }

                        if (sbe.data != null && sbe.data.Length > 0)
                        {
                            // This marker is sized and placed with Global.Scale rather than
                            // MenuScale.
                            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, new Vector2(_position.X + 22 * GameSettings.Global.Scale, _drawStringpos.Y + 13 * GameSettings.Global.Scale), blankRectangle, Color.DarkSeaGreen, 0f, new Vector2(blankRectangle.Width * 0.5f, blankRectangle.Height * 0.5f), (10 * GameSettings.Global.Scale) / blankRectangle.Width, SpriteEffects.None, 0f);

                        }


                        // Column layout: position at 30, name at 145 and time at 145 + 265 scaled
                        // pixels from the panel's left edge.
                        _drawStringpos.X = _position.X + 30 * GameSettings.Global.MenuScale;
                        if (sbe.positionstring != null)
                        {
                            DrawingManager.DrawOnHudLayer(ArrangerGame.screenManager.Font, sbe.positionstring, _drawStringpos, _textColor, 0, Vector2.Zero, _textScale, SpriteEffects.None, 0f);
                        }
                        _drawStringpos.X = _position.X + 145 * GameSettings.Global.MenuScale;
                        DrawingManager.DrawOnHudLayer(ArrangerGame.screenManager.Font, sbe.username, _drawStringpos, _textColor, 0, Vector2.Zero, _textScale, SpriteEffects.None, 0f);

                        _drawStringpos.X += _scoreboardEntrySize.X;
                        // Points are read as milliseconds and shown as zero-padded hh:mm:ss. For
                        // example, 3723000 shows as 01:02:03. Abs makes negative points show as
                        // positive, and whole days are dropped because TimeSpan.Hours only runs
                        // from 0 to 23.
                        TimeSpan timeSpan = TimeSpan.FromMilliseconds(Math.Abs(sbe.points));
                        DrawingManager.DrawOnHudLayer(ArrangerGame.screenManager.Font, string.Format("{0}:{1}:{2}", timeSpan.Hours < 10 ? "0" + timeSpan.Hours.ToString() : timeSpan.Hours.ToString(), timeSpan.Minutes < 10 ? "0" + timeSpan.Minutes.ToString() : timeSpan.Minutes.ToString(), timeSpan.Seconds < 10 ? "0" + timeSpan.Seconds.ToString() : timeSpan.Seconds.ToString()), _drawStringpos, _textColor, 0, Vector2.Zero, _textScale, SpriteEffects.None, 0f);



                        _drawStringpos.Y += _scoreboardEntrySize.Y;

                    }
                }

            }
            if (NeedRefresh)
            {
                // Fetches again only when the stack is back to the menu screen plus one other. The
                // flag is then cleared, so a single request goes out.
                if (ArrangerGame.screenManager.NrOfScreens() == 2)
                {
                    GetLeaderboard();
                    NeedRefresh = false;
                }
            }
            else
            {
                if (ArrangerGame.screenManager.NrOfScreens() > 2)
                {
                    NeedRefresh = true;
                }
            }
            GameSettings.Global.MenuScale = oldscale;

        }
    }

}
