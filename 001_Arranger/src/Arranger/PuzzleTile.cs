/*
 * Represents one jigsaw piece. It knows its solved grid cell and its slice of the shared puzzle
 * texture, and keeps one DrawRequest that is reused every frame. Construction and drawing read
 * static GameplayScreen state, so the current puzzle, texture, shape render targets and effect
 * must exist first. Neighbouring pieces merge through TryJoinGroup into a PuzzleTileGroup. The
 * Anim and Reset methods arm or clear timers that Draw applies and then decays by elapsed time.
 * For shaped pieces, Draw adds a shadow pass and brackets the piece with begin and end effect
 * requests that mask it by its shape render target.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using FloodedRenderEngine.Drawing;

namespace Arranger
{
    public class PuzzleTile
    {
        /// <summary>
        /// Also selects this piece's entry in tile_shape_renderTarget.
        /// </summary>
        public int Index;
        /// <summary>
        /// Solved cell of the piece, compared against board coordinates in TryJoinGroup.
        /// </summary>
        public Point TilePosition;

        protected DrawRequest drawRequest;
        protected DrawRequest effectBeginDrawRequest;
        protected DrawRequest effectEndDrawRequest;
        protected DrawingBlendingType blendingType;

        public PuzzleTileGroup PuzzleTileGroup;

        /// <summary>
        /// Animation timers are active while above zero, and Draw lowers each toward zero at its
        /// own rate.
        /// </summary>
        float joinGroupAnimTime;
        float JoinGroupAnimStrength;
        float rotateAnimTime;
        float liftAnimTime;
        float positionAnimTime;
        float scaleAnimTime;
        Vector2 lastPosition;
        /// <summary>
        /// Moves toward 0 on low performance levels and toward 1 otherwise, blending the resting
        /// shadow offset in or out.
        /// </summary>
        float lowPerfAnimTime;
        float lastScale;

        public Texture2D Texture
        {
            get { return drawRequest.texture; }
            set { drawRequest.texture = value; }
        }

        public Color TintColor
        {
            get { return drawRequest.tint; }
            set { drawRequest.tint = value; }
        }

        public float Rotation
        {
            get { return drawRequest.rotation; }
            // Every rotation change starts a quarter-turn animation, drawn from a quarter turn
            // behind the new value back to it.
            set
            {
                drawRequest.rotation = value;
                rotateAnimTime = 1f;
            }
        }

        public Rectangle SourceRectangle
        {
            // The constructor always assigns a source rectangle, so Value is present.
            get { return drawRequest.sourceRectangle.Value; }
            set { drawRequest.sourceRectangle = value; }
        }

        public PuzzleTile(int _index, Point _tilePosition)
        {
            Index = _index;
            TilePosition = _tilePosition;

            int sourceX = _tilePosition.X;
            int sourceY = _tilePosition.Y;
            // With rotate90, the texture slice is remapped. With GridSize.X 4, tile (0,0) reads
            // source cell (0,3) and tile (1,2) reads (2,2).
            if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
            {
                sourceX = _tilePosition.Y;
                sourceY = GameSettings.GridSize.X - 1 - _tilePosition.X;
            }

            PuzzleTileGroup = null;
            joinGroupAnimTime = 0f;
            lowPerfAnimTime = 1f;
            blendingType = DrawingBlendingType.AlphaBlend;
            liftAnimTime = 0f;
            positionAnimTime = 0f;
            scaleAnimTime = 0f;
            rotateAnimTime = 0f;

            drawRequest = new DrawRequest();
            drawRequest.texture = GameplayScreen.puzzleTexture;
            drawRequest.tint = Color.White;
            drawRequest.scaleRatio = new Vector2(1f);
            // Random start rotation of -π plus a whole number of quarter turns chosen by Next(4).
            drawRequest.rotation = -MathHelper.Pi + RandomMath.Random.Next(4) * MathHelper.Pi * 0.5f;

            // Shaped pieces widen the slice by JigSize.Y on every side so knobs fit. With TileSize
            // 100×100, JigSize.Y 20 and cell (1,0), this gives (80,-20,140,140).
            if (GameSettings.Global.UseShapedPieces && GameplayScreen.CurrentPuzzle != null && GameplayScreen.CurrentPuzzle.SavedPuzzle != null && GameplayScreen.CurrentPuzzle.SavedPuzzle.ShapeTileSet > 0)
                drawRequest.sourceRectangle = new Rectangle(sourceX * GameSettings.TileSize.X - GameplayScreen.JigSize.Y, sourceY * GameSettings.TileSize.Y - GameplayScreen.JigSize.Y, GameSettings.TileSize.X + GameplayScreen.JigSize.Y * 2, GameSettings.TileSize.Y + GameplayScreen.JigSize.Y * 2);
            else
                drawRequest.sourceRectangle = new Rectangle(sourceX * GameSettings.TileSize.X, sourceY * GameSettings.TileSize.Y, GameSettings.TileSize.X, GameSettings.TileSize.Y);

            // Pivot at the slice centre, so pieces rotate and scale about their middle.
            drawRequest.pivot = new Vector2(drawRequest.sourceRectangle.Value.Width * 0.5f, drawRequest.sourceRectangle.Value.Height * 0.5f);
            drawRequest.isPivotRelative = false;
            drawRequest.tint = Color.White;
            drawRequest.IgnoreCamera = true;

            if (GameSettings.Global.UseShapedPieces && GameplayScreen.CurrentPuzzle != null && GameplayScreen.CurrentPuzzle.SavedPuzzle != null && GameplayScreen.CurrentPuzzle.SavedPuzzle.ShapeTileSet > 0)
            {
                // Begin and end requests bracket the piece draw; the begin request carries the
                // textureOffset parameter that Draw fills each frame.
                effectBeginDrawRequest = new DrawRequest(null, Vector2.Zero, false, null, 0f, Vector2.One, Vector2.One, false, Color.White, false, false, null, GameplayScreen.shapedPiece_effect, EffectRequestType.Begin, true);
                effectBeginDrawRequest.effectParameter = GameplayScreen.shapedPiece_effect.Parameters["textureOffset"];
                effectEndDrawRequest = new DrawRequest(null, Vector2.Zero, false, null, 0f, Vector2.One, Vector2.One, false, Color.White, false, false, null, null, EffectRequestType.End, true);
            }
        }

        public void TryJoinGroup(PuzzleTile _otherTile, Point _otherTileCords, Point _thisTileCords)
        {
            float targetRotation = 0f;
            if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
                targetRotation = MathHelper.PiOver2;

            // Joins only if both pieces are within 0.1 rad of the solved rotation (0, or π/2 with
            // rotate90). Their solved-cell offset must also equal their board offset. For example,
            // TilePositions (1,2) and (2,2) at board coordinates (3,3) and (4,3) both differ by
            // (1,0).
            if (Math.Abs(Rotation - targetRotation) < 0.1f && Math.Abs(_otherTile.Rotation - targetRotation) < 0.1f
                && _otherTile.TilePosition.X - TilePosition.X == _otherTileCords.X - _thisTileCords.X
                && _otherTile.TilePosition.Y - TilePosition.Y == _otherTileCords.Y - _thisTileCords.Y)
            {
                // An existing group absorbs this piece; otherwise a new group is formed around the
                // other piece.
                if (_otherTile.PuzzleTileGroup != null)
                {
                    _otherTile.PuzzleTileGroup.JoinGroup(this);
                    return;
                }
                _otherTile.PuzzleTileGroup = new PuzzleTileGroup(_otherTile);
                _otherTile.PuzzleTileGroup.JoinGroup(this);
            }
        }

        public void TryExitGroup()
        {
            if (PuzzleTileGroup != null)
                PuzzleTileGroup.ExitGroup(this);
        }

        public void JoinGroupAnim(float _delay)
        {
            // A delay of 0 gives strength 1 and time 1. A delay of 0.5 gives strength 0.55 and
            // time 1.5. Because Draw only dims while the time is below 1 and it decays at 1.5 per
            // second, that dip starts after about 0.33 s.
            JoinGroupAnimStrength = 1f - _delay * 0.9f;
            joinGroupAnimTime = 1f + _delay;
        }

        public void ResetGraphics()
        {
            drawRequest.texture = GameplayScreen.puzzleTexture;
        }

        public void ResetRotation()
        {
            rotateAnimTime = 0f;
        }

        public void ResetPosition()
        {
            positionAnimTime = 0f;
        }

        public void ResetScale()
        {
            scaleAnimTime = 0f;
        }

        public void AnimToPosition(Vector2 _pos, bool _scale)
        {
            positionAnimTime = 1f;
            // Vector2.One means start from the position drawn last frame.
            if (_pos == Vector2.One)
                lastPosition = drawRequest.position;
            else
                lastPosition = _pos;

            // Passing true also starts a scale animation from the current scale.
            if (_scale)
            {
                scaleAnimTime = 1f;
                lastScale = drawRequest.scaleRatio.X;
            }
        }

        public void AnimFromScale(float _startScale)
        {
            scaleAnimTime = 1f;
            lastScale = _startScale;
        }

        public void Draw(Vector2 _position, float _scale, float _alpha, int _layer, bool _ignoreCamera, float _elapsedTime)
        {
            // Skips pieces outside the camera view, using half the scaled width in world units as
            // the radius; ignore-camera draws are never culled.
            if (!_ignoreCamera && !GameplayScreen.Camera.OnScreen(_position, drawRequest.sourceRectangle.Value.Width * 0.5f * _scale / GameplayScreen.Camera.Zoom.X))
                return;

            // Saved because the rotation animation changes the shared request for this draw and
            // restores it afterwards.
            float originalRotation = drawRequest.rotation;

            // A zero elapsed time draws the resting state without animation offsets, shadow or
            // timer updates.
            if (_elapsedTime > 0f)
            {
                // At timer 1 the piece is drawn at the saved start and glides to the requested
                // value as the timer falls.
                if (positionAnimTime > 0f)
                    _position = Vector2.Lerp(_position, lastPosition, positionAnimTime);
                if (scaleAnimTime > 0f)
                    _scale = MathHelper.Lerp(_scale, lastScale, scaleAnimTime);

                // Triangular dip in alpha. At time 0.5 the drop peaks at 0.1 × strength, and at
                // 0.25 or 0.75 it is half that.
                if (joinGroupAnimTime > 0f && joinGroupAnimTime < 1f)
                {
                    if (joinGroupAnimTime < 0.5f)
                        _alpha -= 0.1f * JoinGroupAnimStrength * joinGroupAnimTime * 2f;
                    else
                        _alpha -= 0.1f * JoinGroupAnimStrength * (1f - (joinGroupAnimTime * 2f - 1f));
                }

                if (rotateAnimTime > 0f)
                    drawRequest.rotation = drawRequest.rotation - MathHelper.PiOver2 * rotateAnimTime;
            }

            drawRequest.scaleRatio = new Vector2(_scale);

            if (GameSettings.Global.UseShapedPieces && GameplayScreen.CurrentPuzzle != null && GameplayScreen.CurrentPuzzle.SavedPuzzle != null && GameplayScreen.CurrentPuzzle.SavedPuzzle.ShapeTileSet > 0)
            {
                Rectangle sourceRectangle = SourceRectangle;
                drawRequest.IgnoreCamera = _ignoreCamera;

                if (_elapsedTime > 0f)
                {
                    // Pieces on layer 8 cast their shadow onto layer 9; all others shadow on their
                    // own layer.
                    int shadowLayer = _layer;
                    if (_layer == 8)
                        shadowLayer = 9;

                    // The shadow is skipped on low performance levels once the blend has faded and
                    // the piece is not lifted.
                    if (GameSettings.PerformanceLevel >= 0 || lowPerfAnimTime != 0f || liftAnimTime > 0f)
                    {
                        Rectangle savedSourceRectangle = drawRequest.sourceRectangle.Value;
                        // The shadow uses the piece's shape texture as a black silhouette, whose
                        // opacity falls from 0.5 at rest to 0.3 fully lifted.
                        drawRequest.texture = GameplayScreen.tile_shape_renderTarget[Index];
                        drawRequest.sourceRectangle = new Rectangle(0, 0, drawRequest.texture.Width, drawRequest.texture.Height);
                        drawRequest.tint = Color.Black * _alpha * (0.5f - 0.2f * liftAnimTime);

                        // With the blend at 0, the shadow offset is 7 × lift. Otherwise it is 2 ×
                        // blend + 5 × lift, so 2 at rest and 7 fully lifted, times the scale.
                        if (GameSettings.PerformanceLevel < 0 && lowPerfAnimTime == 0f)
                            drawRequest.position = _position + new Vector2(7f * liftAnimTime, 7f * liftAnimTime) * _scale;
                        else
                            drawRequest.position = _position + new Vector2(2f * lowPerfAnimTime + 5f * liftAnimTime, 2f * lowPerfAnimTime + 5f * liftAnimTime) * _scale;

                        DrawingManager.DrawOnLayer(drawRequest, shadowLayer, blendingType);

                        // Restores the piece texture and slice before the main pass reuses the
                        // request.
                        drawRequest.texture = GameplayScreen.puzzleTexture;
                        drawRequest.sourceRectangle = savedSourceRectangle;
                    }
                }

                // Gives the effect the texture-to-slice size ratio and, below, the slice origin as
                // a fraction of the texture.
                GameplayScreen.shapedPiece_effect.Parameters["textureSize"].SetValue(new Vector2((float)drawRequest.texture.Width / (float)sourceRectangle.Width, (float)drawRequest.texture.Height / (float)sourceRectangle.Height));
                effectBeginDrawRequest.texture = GameplayScreen.tile_shape_renderTarget[Index];
                effectBeginDrawRequest.effectParameterValue = new Vector2((float)sourceRectangle.X / (float)drawRequest.texture.Width, (float)sourceRectangle.Y / (float)drawRequest.texture.Height);
                DrawingManager.DrawOnLayer(effectBeginDrawRequest, _layer, DrawingBlendingType.AlphaBlend);

                drawRequest.tint = Color.White * _alpha;
                drawRequest.position = _position;
                DrawingManager.DrawOnLayer(drawRequest, _layer, blendingType);

                DrawingManager.DrawOnLayer(effectEndDrawRequest, _layer, DrawingBlendingType.AlphaBlend);
            }
            else
            {
                // Plain pieces draw with no shadow and no effect.
                drawRequest.tint = Color.White * _alpha;
                drawRequest.IgnoreCamera = _ignoreCamera;
                drawRequest.position = _position;
                DrawingManager.DrawOnLayer(drawRequest, _layer, blendingType);
            }

            if (_elapsedTime > 0f)
            {
                if (rotateAnimTime > 0f)
                {
                    // Restores the real rotation so the next frame recomputes the animated angle
                    // from it.
                    drawRequest.rotation = originalRotation;
                    rotateAnimTime = Math.Max(0f, rotateAnimTime - _elapsedTime * 6f);
                }

                // Layer 1 raises the lift timer at 12 per second, fully lifted in about 0.08 s;
                // other layers lower it at the same rate.
                if (_layer == 1)
                    liftAnimTime = Math.Min(1f, liftAnimTime + _elapsedTime * 12f);
                else if (liftAnimTime > 0f)
                    liftAnimTime = Math.Max(0f, liftAnimTime - _elapsedTime * 12f);

                // Position and scale timers, like rotation, run out in about 1/6 s; the join timer
                // falls at 1.5 per second.
                if (positionAnimTime > 0f)
                    positionAnimTime = Math.Max(0f, positionAnimTime - _elapsedTime * 6f);
                if (scaleAnimTime > 0f)
                    scaleAnimTime = Math.Max(0f, scaleAnimTime - _elapsedTime * 6f);
                if (joinGroupAnimTime > 0f)
                    joinGroupAnimTime = Math.Max(0f, joinGroupAnimTime - _elapsedTime * 1.5f);

                // The shadow blend moves 0.5 per second toward 0 or 1, depending on the
                // performance level.
                if (GameSettings.PerformanceLevel < 0 && lowPerfAnimTime > 0f)
                    lowPerfAnimTime = Math.Max(0f, lowPerfAnimTime - _elapsedTime * 0.5f);
                else if (GameSettings.PerformanceLevel >= 0 && lowPerfAnimTime < 1f)
                    lowPerfAnimTime = Math.Min(1f, lowPerfAnimTime + _elapsedTime * 0.5f);
            }
        }
    }
}
