/*
 * Draws one match entry of a battles pivot menu as a tile that flips between an info face (map
 * thumbnail, opponent, new-turn and crown icons) and an action face (play or wait button, optional
 * remove button). Selection is shared with the owning BattlesPivot through its static
 * selectedListItemIndex and selectedListType, which this item writes when clicked and reconciles
 * in Draw, so only one tile across all three turn lists stays selected. A flip is started by
 * Clicked or UnSelect setting isRotating. PreRender then renders each animation frame into an
 * off-screen render target with a perspective effect, and Draw shows that target until the flip
 * ends. LoadContent must run before any tile draws, because the shared texture rectangles stay
 * empty until then and Draw does nothing while they are empty.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine.Drawing;
using MexondGamesServices.MexondGamesServiceReference;
using SharedClasses;

namespace Arranger.PivotMenuSystem
{
    class BattlesPivotItem : PivotMenuItem, IDisposable
    {
        /// <summary>
        /// Selects which global turn array an entry belongs to. Length is also stored in
        /// BattlesPivot.selectedListType as the value meaning no tile is selected, paired with
        /// index -1.
        /// </summary>
        public enum TurnListType
        {
            myTurn,
            theirTurn,
            completed,
            Length
        }

        /// <summary>
        /// Position of this turn in its own list, matched by turnID in the constructor. It stays 0
        /// when the list is null or has no match, and it is the key compared against the pivot's
        /// shared selection.
        /// </summary>
        public TurnInfo turnInfo;
        TurnListType turnListType;
        int turnListIndex;

        /// <summary>
        /// Puzzle whose Name equals the turn's mapName; its ThumbTexture sizes the thumbnail and
        /// the inner panels in both PreRender and Draw.
        /// </summary>
        PuzzleListItem puzzleListItem;

        /// <summary>
        /// The Width == 0 test makes the lookups run once for all instances, since a default
        /// Rectangle is zero-sized. The trial lock tile is only fetched in trial mode, which
        /// matches Draw only using it when IsTrial is set.
        /// </summary>
        public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
            if (puzzleList_BackgroundTexture.Width == 0)
            {
                if (GameSettings.Global.IsTrial)
                    puzzleList_TrialLockTexture = GameSettings.Global.MenuMaterial.GetTileByName("Locked_trial").SourceRectangle;

                puzzleList_BackgroundTexture = BattleScreen.BattleMenuMaterial.GetTileByName("menuitem_long").SourceRectangle;
                blank_Texture = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;

                puzzleList_PlayTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_playnow").SourceRectangle;
                puzzleList_WaitTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_wait").SourceRectangle;

                puzzleList_RemoveTexture = BattleScreen.BattleMenuMaterial.GetTileByName("menuitem_delete").SourceRectangle;

                puzzleList_IsNewsTexture = GameSettings.Global.MenuMaterial.GetTileByName("ico_new").SourceRectangle;
                puzzleList_CrownTexture = GameSettings.Global.MenuMaterial.GetTileByName("ico_crown").SourceRectangle;
            }
        }


        /// <summary>
        /// Source rectangles in the two menu atlases, shared by every tile; the background one
        /// doubles as the loaded flag checked by LoadContent and Draw.
        /// </summary>
        static Rectangle puzzleList_BackgroundTexture;
        static Rectangle blank_Texture;
        static Rectangle puzzleList_PlayTexture;
        static Rectangle puzzleList_WaitTexture;
        static Rectangle puzzleList_RemoveTexture;
        static Rectangle puzzleList_TrialLockTexture;
        static Rectangle puzzleList_IsNewsTexture;
        static Rectangle puzzleList_CrownTexture;

        /// <summary>
        /// Holds an UnSelect request that arrived mid-flip; Draw replays it once the flip finishes,
        /// and Clicked ignores button hits while it is set.
        /// </summary>
        bool showRemoveBtn = false;
        bool wantToUnselect = false;

        /// <summary>
        /// Already toggled when a flip starts, so during a flip it describes the face being turned
        /// towards, not the face currently shown.
        /// </summary>
        bool isSelected = false;

        BasicEffect effect;
        /// <summary>
        /// Off-screen surface for the flip animation, created lazily by PreRender and dropped on
        /// device reset or dispose.
        /// </summary>
        RenderTarget2D renderTarget;

        /// <summary>
        /// Centres of the buttons as last drawn, stored by Draw and read by Clicked for
        /// hit-testing; the pressed flags only darken the button for the next Draw, which clears
        /// them.
        /// </summary>
        Vector2 playBtnPos;
        bool playBtnPressed = false;
        Vector2 removeBtnPos;
        bool removeBtnPressed = false;

        Color tileColor = new Color(4, 100, 167);
        bool isRotating = false;
        /// <summary>
        /// Advances from 0 to π during a flip; the first half shows the old face and the second
        /// half the new one.
        /// </summary>
        float rotationTime = 0;

        public BattlesPivotItem(TurnInfo _turnInfo, TurnListType _turnListType, BattlesPivot _motherPivot)
            : base(null, _motherPivot, null, Rectangle.Empty)
        {
            turnListType = _turnListType;
            turnInfo = _turnInfo;

            // The default branch covers both completed and Length, so any value other than myTurn
            // and theirTurn reads Turn_Completed.
            TurnInfo[] turnListItems;
            switch (_turnListType)
            {
                case TurnListType.myTurn: turnListItems = GameSettings.Global.Turn_MyTurn; break;
                case TurnListType.theirTurn: turnListItems = GameSettings.Global.Turn_Waiting; break;
                default: turnListItems = GameSettings.Global.Turn_Completed; break;
            }

            if (turnListItems != null)
            {
                for (int a = 0; a < turnListItems.Length; a++)
                {
                    if (turnListItems[a].turnID == _turnInfo.turnID)
                    {
                        turnListIndex = a;
                        break;
                    }
                }
            }

            // The break leaves only the inner loop, so each list yields its first match by name
            // and a match in a later list replaces one found in an earlier list.
            for (int a = 0; a < GameSettings.PuzzleLists.Length; a++)
            {
                if (GameSettings.PuzzleLists[a] != null)
                {
                    for (int b = 0; b < GameSettings.PuzzleLists[a].PuzzleItems.Count; b++)
                    {
                        if (GameSettings.PuzzleLists[a].PuzzleItems[b] != null && GameSettings.PuzzleLists[a].PuzzleItems[b].Name == turnInfo.mapName)
                        {
                            puzzleListItem = GameSettings.PuzzleLists[a].PuzzleItems[b];
                            break;
                        }
                    }
                }
            }

            // Restores the highlighted state when tiles are rebuilt while the pivot still
            // remembers this entry as selected.
            if (BattlesPivot.selectedListItemIndex == turnListIndex && BattlesPivot.selectedListType == turnListType)
                isSelected = true;

            ResolutionChanged();
        }


        /// <summary>
        /// Disposes the render target and effect before the base class, nulling them so a later
        /// PreRender call would recreate them.
        /// </summary>
        public override void Dispose()
        {
            if (renderTarget != null && !renderTarget.IsDisposed)
            {
                renderTarget.Dispose();
                renderTarget = null;
            }

            if (effect != null && !effect.IsDisposed)
            {
                effect.Dispose();
                effect = null;
            }

            base.Dispose();
        }


        /// <summary>
        /// Height is also a multiplier for the inner panel height in PreRender and Draw, so
        /// changing it here stretches those panels too.
        /// </summary>
        public override void ResolutionChanged()
        {
            this.Width = 2;
            this.Height = 1;
        }

        public override void HandleInput(InputState _input, bool _selected)
        {
            base.HandleInput(_input, _selected);
            if (isPressed && !_input.NewClick)
            {
                Clicked();
            }
        }

        /// <summary>
        /// Returns 0 when a new click lands on the remove button, 1 when it lands on the play
        /// button, and -1 otherwise, including every click during a flip. Hit boxes are centred on
        /// the positions saved by the last Draw and sized by MenuScale; for example a
        /// 100-pixel-wide texture at MenuScale 0.8 gives an 80-pixel box starting 40 pixels left of
        /// the centre. A held, non-new click over a button only marks it pressed for the darkened
        /// draw.
        /// </summary>
        public int Clicked()
        {
            if (isRotating)
                return -1;

            if (isSelected)
            {
                if (!wantToUnselect)
                {
                    Vector2 clickPos = ArrangerGame.screenManager.Input.NewClick ? ArrangerGame.screenManager.Input.ClickPosition : ArrangerGame.screenManager.Input.GetMousePosition();

                    // The remove button is tested first and only when it is shown, so where the
                    // two boxes overlap the remove action wins.
                    if (showRemoveBtn && InputHelper.ClickedOnObject(clickPos, new Vector2(removeBtnPos.X - (float)puzzleList_RemoveTexture.Width * GameSettings.Global.MenuScale * 0.5f, removeBtnPos.Y - (float)puzzleList_RemoveTexture.Height * GameSettings.Global.MenuScale * 0.5f), (int)((float)puzzleList_RemoveTexture.Width * GameSettings.Global.MenuScale), (int)((float)puzzleList_RemoveTexture.Height * GameSettings.Global.MenuScale)))
                    {
                        if (!ArrangerGame.screenManager.Input.NewClick)
                            removeBtnPressed = true;
                        else
                            return 0;
                    }
                    else if (InputHelper.ClickedOnObject(clickPos, new Vector2(playBtnPos.X - (float)puzzleList_PlayTexture.Width * GameSettings.Global.MenuScale * 0.5f, playBtnPos.Y - (float)puzzleList_PlayTexture.Height * GameSettings.Global.MenuScale * 0.5f), (int)((float)puzzleList_PlayTexture.Width * GameSettings.Global.MenuScale), (int)((float)puzzleList_PlayTexture.Height * GameSettings.Global.MenuScale)))
                    {
                        if (!ArrangerGame.screenManager.Input.NewClick)
                            playBtnPressed = true;
                        else
                            return 1;
                    }
                }
            }
            else if (ArrangerGame.screenManager.Input.NewClick)
            {
                // Publishing this tile as the selection makes every other selected tile unselect
                // itself in its next Draw.
                BattlesPivot.selectedListItemIndex = turnListIndex;
                BattlesPivot.selectedListType = turnListType;
                isSelected = !isSelected;
                isRotating = true;
            }

            return -1;
        }

        /// <summary>
        /// A call during a flip cannot act at once; if the tile is flipping towards selected it
        /// records the request for Draw, and if it is already flipping away the call is dropped.
        /// The shared selection is cleared only when it still points at this tile, so it never
        /// wipes a newer selection made by another tile.
        /// </summary>
        public void UnSelect()
        {
            if (isRotating)
            {
                if (isSelected)
                    wantToUnselect = true;
                return;
            }

            if (isSelected)
            {
                if (BattlesPivot.selectedListItemIndex == turnListIndex && BattlesPivot.selectedListType == turnListType)
                {
                    BattlesPivot.selectedListItemIndex = -1;
                    BattlesPivot.selectedListType = TurnListType.Length;
                }
                isSelected = !isSelected;
                isRotating = true;
            }
        }

        /// <summary>
        /// Only the render target is dropped; PreRender recreates it on the next flip frame, and
        /// the effect is kept.
        /// </summary>
        public void GraphicsDevice_DeviceReset()
        {
            if (renderTarget != null)
            {
                renderTarget.Dispose();
                renderTarget = null;
            }
        }

        /// <summary>
        /// Does nothing unless a flip is running. Each call advances rotationTime by six times the
        /// elapsed value, capped at π, so a flip takes π/6 units of _elapsedTime. Reaching π resets
        /// the time and ends the flip in the same call, and that final frame is still rendered at
        /// angle 0.
        /// </summary>
        public override void PreRender(SpriteBatch _spriteBatch, float _elapsedTime, bool _selected)
        {
            if (!isRotating)
                return;

            rotationTime = Math.Min(rotationTime + _elapsedTime * 6f, (float)Math.PI);
            if (rotationTime == (float)Math.PI)
            {
                rotationTime = 0;
                isRotating = false;
            }

            if (renderTarget == null)
            {
                // Twenty pixels wider than the background, giving horizontal room in the target
                // beyond the sprite's width.
                renderTarget = new RenderTarget2D(_spriteBatch.GraphicsDevice, puzzleList_BackgroundTexture.Width + 20, puzzleList_BackgroundTexture.Height, false, SurfaceFormat.Color, DepthFormat.Depth16);
            }
            if (effect == null)
            {
                effect = new BasicEffect(_spriteBatch.GraphicsDevice);
                effect.TextureEnabled = true;
                effect.VertexColorEnabled = true;
            }

            // Everything until SetRenderTarget(null) at the end goes to the off-screen surface.
            // Without that reset, later drawing in the frame would also land in the target.
            _spriteBatch.GraphicsDevice.SetRenderTarget(renderTarget);
            Viewport viewport = _spriteBatch.GraphicsDevice.Viewport;


            // Create a camera position and lookat
            Vector3 cameraPosition = new Vector3(0f, 50f, 1000f);
            Vector3 cameraLookAtVector = new Vector3(0f, 0f, -1f);

            // Generate a view matrix
            Matrix viewMatrix = Matrix.CreateLookAt(cameraPosition, cameraPosition + cameraLookAtVector, Vector3.Up);

            // Generate a projection matrix
            Matrix projectionMatrix = Matrix.CreatePerspectiveFieldOfView(5f * (float)Math.PI / 180f,
               _spriteBatch.GraphicsDevice.Viewport.AspectRatio, 1, 10000);

            // The viewport read after SetRenderTarget is the target's, so drawPos.Y is half the
            // target height; the world transform uses half of that again as the offset around the
            // rotation.
            Vector3 drawPos = new Vector3(puzzleList_BackgroundTexture.Height * 0.5f, viewport.Height * 0.5f, 1);
            // Folds the flip into one quarter turn each way. For example, rotationTime 1.0 gives
            // angle 1.0, while rotationTime 2.0 gives 2.0 − π ≈ −1.14, so the second half comes
            // back from the opposite side instead of showing the tile's back.
            float angle = MathHelper.WrapAngle(rotationTime > (float)Math.PI * 0.5f ? -(float)Math.PI + rotationTime : rotationTime);
            // The Y scale of -1 turns SpriteBatch's downward Y into the effect's upward world Y.
            // The translations on either side of CreateRotationX set the line about which the tile
            // tilts; because the rotation is about X, the tile turns top over bottom.
            effect.World = Matrix.CreateScale(1, -1, 1) *
                Matrix.CreateTranslation(new Vector3(0, drawPos.Y * 0.5f, 0)) *
                Matrix.CreateRotationX(angle) *
                Matrix.CreateTranslation(new Vector3(drawPos.X, drawPos.Y * 0.5f, drawPos.Z));
            effect.Projection = projectionMatrix;
            effect.View = viewMatrix;


            // A transparent clear keeps the area around the tilted tile see-through when Draw
            // composites the target.
            _spriteBatch.GraphicsDevice.Clear(Color.Transparent);

            _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, effect);


            float alpha = 1;
            Vector2 drawPosition = Vector2.Zero;
            Color tint = Color.White;
            float scale = 1;

            float innerScale = 0.5f;
            float backgroundScale = 0.75f;
            Vector2 originalPos = drawPosition;

            // The margin that centres a half-size thumbnail vertically in the background, reused
            // as the left margin. For example, a background 120 high and a thumbnail 160 high give
            // (120 − 80) × 0.5 = 20 pixels.
            Point thumbOffset = new Point((int)((puzzleList_BackgroundTexture.Height - (float)puzzleListItem.ThumbTexture.Height * innerScale) * scale * 0.5f), (int)((puzzleList_BackgroundTexture.Height - (float)puzzleListItem.ThumbTexture.Height * innerScale) * scale * 0.5f));
            Rectangle backgroundRectangle = new Rectangle(
                (int)(drawPosition.X + thumbOffset.X),
                (int)(drawPosition.Y + thumbOffset.Y),
                (int)((float)puzzleList_BackgroundTexture.Width * scale - (float)thumbOffset.X * 2f),
                Height * (int)((float)puzzleList_BackgroundTexture.Height * scale - (float)thumbOffset.Y * 2f));

            drawPosition.X += puzzleList_BackgroundTexture.Width * 0.5f * scale;
            drawPosition.Y += puzzleList_BackgroundTexture.Height * 0.5f * scale;


            _spriteBatch.Draw(BattleScreen.BattleMenuMaterial.Texture, drawPosition, puzzleList_BackgroundTexture, tint, 0, new Vector2(puzzleList_BackgroundTexture.Width * 0.5f, puzzleList_BackgroundTexture.Height * 0.5f), scale, SpriteEffects.None, 0);

            // Chooses the face from flip progress: the button face is drawn while an unselected
            // tile is in its first half (the old selected face turning away) or a selected tile is
            // past halfway or still. Otherwise the info face is drawn.
            if ((!isSelected && rotationTime <= (float)Math.PI * 0.5f && isRotating) ||
                (isSelected && (rotationTime > (float)Math.PI * 0.5f || !isRotating)))
            {
                drawPosition.X += puzzleList_BackgroundTexture.Width * -0.35f * scale;

                if (showRemoveBtn)
                    _spriteBatch.Draw(BattleScreen.BattleMenuMaterial.Texture, drawPosition, puzzleList_RemoveTexture, tint, 0, new Vector2(puzzleList_RemoveTexture.Width * 0.5f, puzzleList_RemoveTexture.Height * 0.5f), scale, SpriteEffects.None, 0);

                drawPosition.X += puzzleList_BackgroundTexture.Width * 0.35f * scale;
                // The play and wait icons share the play texture's size for their origin, and both
                // draw at 60% scale.
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, drawPosition, turnListType == TurnListType.myTurn ? puzzleList_PlayTexture : puzzleList_WaitTexture, tint, 0, new Vector2(puzzleList_PlayTexture.Width * 0.5f, puzzleList_PlayTexture.Height * 0.5f), scale * 0.6f, SpriteEffects.None, 0);
            }
            else
            {
                drawPosition.X += puzzleList_BackgroundTexture.Width * -0.25f * scale;

                // Splits the inner strip into a 75% panel and a remainder, leaving a small gap
                // between them; the thumbnail and name sit over the first panel and the crown over
                // the second.
                Rectangle tempRectangle = backgroundRectangle;
                tempRectangle.Width = (int)(backgroundRectangle.Width * backgroundScale) - 1;
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, tempRectangle, blank_Texture, tileColor * 0.6f);
                tempRectangle.X = backgroundRectangle.X + tempRectangle.Width + 1;
                tempRectangle.Width = backgroundRectangle.Width - (tempRectangle.Width + 2);
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, tempRectangle, blank_Texture, tileColor * 0.6f);

                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(originalPos.X + thumbOffset.X, drawPosition.Y), puzzleListItem.ThumbTexture, tint, 0, new Vector2(0, puzzleListItem.ThumbTexture.Height * 0.5f), new Vector2(scale * innerScale), SpriteEffects.None, 0);

                drawPosition.X += puzzleList_BackgroundTexture.Width * 0.15f * scale;
                if (turnInfo.playerIDs.Length > 1)
                {
                    // Shows the other player's name: if the first ID is the local user the second
                    // name is used, otherwise the first. Single-player turns draw no name.
                    string opponentName = string.Format("VS.\n{0}", turnInfo.playerIDs[0] == GameSettings.Global.OnlineUserID ? turnInfo.playerNames[1] : turnInfo.playerNames[0]);
                    _spriteBatch.DrawString(ArrangerGame.screenManager.Font, opponentName, drawPosition, tint, 0, ArrangerGame.screenManager.Font.MeasureString(opponentName) * 0.5f, 0.5f * scale, SpriteEffects.None, 0);
                }

                drawPosition.X = backgroundRectangle.X + backgroundRectangle.Width * backgroundScale - 1;
                if (turnInfo.isNews)
                {
                    _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, drawPosition, puzzleList_IsNewsTexture, tint, 0, new Vector2(puzzleList_IsNewsTexture.Width * 0.5f, puzzleList_IsNewsTexture.Height * 0.5f), scale, SpriteEffects.None, 0);
                }

                if (turnListType == TurnListType.completed)
                {
                    Color crownColor = tint;
                    // A lost match keeps the crown shape but draws it black at half opacity.
                    if (!turnInfo.isWinner)
                        crownColor = Color.Black * alpha * 0.5f;

                    drawPosition.X += backgroundRectangle.Width * ((1f - backgroundScale) * 0.5f) + 1;
                    _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, drawPosition, puzzleList_CrownTexture, crownColor, 0, new Vector2(puzzleList_CrownTexture.Width * 0.5f, puzzleList_CrownTexture.Height * 0.5f), scale, SpriteEffects.None, 0);
                }
            }
            _spriteBatch.End();

            // Drop the render target
            _spriteBatch.GraphicsDevice.SetRenderTarget(null);
        }


        /// <summary>
        /// Runs every frame from the pivot. Before drawing it settles the shared selection, but
        /// only while no flip is running. A replayed UnSelect takes priority; a selected tile no
        /// longer named by the pivot flips away; an unselected tile still named by the pivot clears
        /// the pivot's selection.
        /// </summary>
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            if (puzzleList_BackgroundTexture.Width == 0)
                return;

            if (!isRotating)
            {
                if (wantToUnselect)
                {
                    wantToUnselect = false;
                    UnSelect();
                }
                else if ((isSelected && (BattlesPivot.selectedListItemIndex != turnListIndex || BattlesPivot.selectedListType != turnListType)))
                {
                    UnSelect();
                }
                else if (!isSelected && (BattlesPivot.selectedListItemIndex == turnListIndex && BattlesPivot.selectedListType == turnListType))
                {
                    BattlesPivot.selectedListItemIndex = -1;
                    BattlesPivot.selectedListType = TurnListType.Length;
                }
            }

            // Saved before any animation offset is applied, so it holds the position passed in.
            lastDrawPosition = _position;
            Color color = Color.White * _alpha;
            Color tint = color;
            // The pressed darkening lasts one frame and only applies to a still, unselected tile;
            // isPressed is cleared here whatever the state.
            if (isPressed)
            {
                isPressed = false;
                if (!isSelected && !isRotating)
                    tint = Color.Black * _alpha;
            }

            float scale = GameSettings.Global.MenuScale;
            // Staggered pulse across tiles. numTiles counts items when scrolling vertically, or
            // columns otherwise, for example (7 − 1) / 3 + 1 = 3 columns for seven items and
            // MaxRows 3. With four tiles animStep is 0.2; for index 1 at time 0.5, the clamp gives
            // 0.3, which folds to 0.2 − 0.1 = 0.1. Scale then becomes 1.016 × MenuScale.
            if (((BattlesPivot)motherPivot).inactiveTileAnimationTime > 0)
            {
                int numTiles = ((BattlesPivot)motherPivot).ScrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical ? ((BattlesPivot)motherPivot).MenuItems.Count : (((BattlesPivot)motherPivot).MenuItems.Count - 1) / ((BattlesPivot)motherPivot).MaxRows + 1;
                int index = ((BattlesPivot)motherPivot).ScrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical ? turnListIndex : turnListIndex / ((BattlesPivot)motherPivot).MaxRows;

                float animStep = 1f / (numTiles + 1);
                float animAlpha = (MathHelper.Clamp(((BattlesPivot)motherPivot).inactiveTileAnimationTime - animStep * index, 0, animStep * 2f));
                if (animAlpha > animStep)
                    animAlpha = animStep - (animAlpha - animStep);

                if (animAlpha > 0)
                {
                    scale = (1f + animAlpha * 0.04f * numTiles) * GameSettings.Global.MenuScale;

                    // Moves the tile left and up by half the extra scale times the texture size,
                    // so the pulse grows outward on all sides; the offset is exact when MenuScale
                    // is 1.
                    _position.X += puzzleList_BackgroundTexture.Width - puzzleList_BackgroundTexture.Width * (1f + (scale - GameSettings.Global.MenuScale) * 0.5f);
                    _position.Y += puzzleList_BackgroundTexture.Height - puzzleList_BackgroundTexture.Height * (1f + (scale - GameSettings.Global.MenuScale) * 0.5f);
                }

            }

            Vector2 originalPos = _position;
            float innerScale = 0.5f;
            Point thumbOffset = new Point((int)((puzzleList_BackgroundTexture.Height - (float)puzzleListItem.ThumbTexture.Height * innerScale) * 0.5f * scale), (int)((puzzleList_BackgroundTexture.Height - (float)puzzleListItem.ThumbTexture.Height * innerScale) * 0.5f * scale));
            Rectangle backgroundRectangle = new Rectangle(
                (int)(_position.X + thumbOffset.X),
                (int)(_position.Y + thumbOffset.Y),
                (int)((float)puzzleList_BackgroundTexture.Width * scale - (float)thumbOffset.X * 2f),
                Height * (int)((float)puzzleList_BackgroundTexture.Height * scale - (float)thumbOffset.Y * 2f));

            _position.X += puzzleList_BackgroundTexture.Width * 0.5f * scale;
            _position.Y += puzzleList_BackgroundTexture.Height * 0.5f * scale;

            // While flipping, a valid render target replaces all normal drawing. If the target is
            // missing or lost, the method falls through and draws the static faces instead.
            if (isRotating)
            {
                if (renderTarget != null && !renderTarget.IsContentLost && !renderTarget.IsDisposed)
                {

                    DrawingManager.DrawOnHudLayer(new DrawRequest(renderTarget, _position, true, null, 0, new Vector2(scale), new Vector2(0.5f), true, color), 1);
                    return;
                }
            }

            DrawingManager.DrawOnHudLayer(new DrawRequest(BattleScreen.BattleMenuMaterial.Texture, _position, true, puzzleList_BackgroundTexture, 0, new Vector2(scale), new Vector2(0.5f), true, tint), 1);


            // Outside a flip this shows the button face for selected tiles. During the fallback
            // flip it shows the face being turned away from, because isSelected has already been
            // toggled.
            if ((isSelected && !isRotating) ||
                (!isSelected && isRotating))
            {
                Color removePressed = removeBtnPressed ? Color.Black * _alpha : color;
                Color playPressed = playBtnPressed ? Color.Black * _alpha : color;
                removeBtnPressed = playBtnPressed = false;

                _position.X += puzzleList_BackgroundTexture.Width * -0.35f * scale;
                // Stored even when the remove button is hidden; Clicked only tests it when
                // showRemoveBtn is set.
                removeBtnPos = _position;

                if (showRemoveBtn)
                    DrawingManager.DrawOnHudLayer(BattleScreen.BattleMenuMaterial.Texture, _position, puzzleList_RemoveTexture, removePressed, 0, new Vector2(puzzleList_RemoveTexture.Width * 0.5f, puzzleList_RemoveTexture.Height * 0.5f), scale, SpriteEffects.None, 0, 1);

                _position.X += puzzleList_BackgroundTexture.Width * 0.35f * scale;
                // Clicked centres the play hit box here but sizes it from the full texture, while
                // the icon is drawn at 60%.
                playBtnPos = _position;
                DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position, turnListType == TurnListType.myTurn ? puzzleList_PlayTexture : puzzleList_WaitTexture, playPressed, 0, new Vector2(puzzleList_PlayTexture.Width * 0.5f, puzzleList_PlayTexture.Height * 0.5f), scale * 0.6f, SpriteEffects.None, 0, 1);

                _position.X += puzzleList_BackgroundTexture.Width * 0.35f * scale;
            }
            else
            {
                _position.X += puzzleList_BackgroundTexture.Width * -0.25f * scale;

                float backgroundScale = 0.75f;
                Rectangle tempRectangle = backgroundRectangle;
                // Unlike PreRender, this split keeps no one-pixel trim on the left panel, so the
                // two paths can differ by a pixel at the gap.
                tempRectangle.Width = (int)(backgroundRectangle.Width * backgroundScale);
                DrawingManager.DrawFilledRectangle(1, tempRectangle, tileColor * 0.6f * _alpha);
                tempRectangle.X = backgroundRectangle.X + tempRectangle.Width + 1;
                tempRectangle.Width = backgroundRectangle.Width - (tempRectangle.Width + 1);
                DrawingManager.DrawFilledRectangle(1, tempRectangle, tileColor * 0.6f * _alpha);

                DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, new Vector2(originalPos.X + thumbOffset.X, _position.Y), true, puzzleListItem.ThumbTexture, 0, new Vector2(scale * innerScale), new Vector2(0, 0.5f), true, color), 1);

                // Trial mode draws the lock over the info face and returns before the name,
                // new-turn and crown icons.
                if (GameSettings.Global.IsTrial)
                {
                    DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, _position, true, puzzleList_TrialLockTexture, 0, new Vector2(scale), new Vector2(0.5f), true, color), 1);
                    return;
                }

                _position.X += puzzleList_BackgroundTexture.Width * 0.15f * scale;
                if (turnInfo.playerIDs.Length > 1)
                {
                    string opponentName = string.Format("VS.\n{0}", turnInfo.playerIDs[0] == GameSettings.Global.OnlineUserID ? turnInfo.playerNames[1] : turnInfo.playerNames[0]);
                    DrawingManager.DrawOnHudLayer(new DrawRequest(ArrangerGame.screenManager.Font, opponentName, _position, ArrangerGame.screenManager.Font.MeasureString(opponentName) * 0.5f, false, true, 0, new Vector2(0.5f * scale), color), 1);
                }

                // The new-turn icon is centred on the split between the two panels.
                _position.X = backgroundRectangle.X + backgroundRectangle.Width * backgroundScale;
                if (turnInfo.isNews)
                {
                    DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, _position, true, puzzleList_IsNewsTexture, 0, new Vector2(scale), new Vector2(0.5f), true, color), 1);
                }

                if (turnListType == TurnListType.completed)
                {
                    Color crownColor = color;
                    if (!turnInfo.isWinner)
                        crownColor = Color.Black * _alpha * 0.5f;

                    // Moves to the middle of the right panel, half of its 25% share past the split
                    // plus one pixel, and centres the crown there.
                    _position.X += backgroundRectangle.Width * ((1f - backgroundScale) * 0.5f) + 1;
                    DrawingManager.DrawOnHudLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, _position, true, puzzleList_CrownTexture, 0, new Vector2(scale), new Vector2(0.5f), true, crownColor), 1);
                }
            }
        }
    }
}
