/*
 * Builds and draws one layer of a puzzle picture from a semicolon-separated description. The
 * constructor parses the layer kind, an optional x:y position and dash-separated animation tokens.
 * It loads textures, effects or a particle effect through the ContentManager and sets up per-layer
 * state. Draw runs every frame inside the caller's open SpriteBatch. It builds position, rotation,
 * scale and opacity from the active animation properties, mostly from
 * GameSettings.Global.TotalElapsedTime, then finishes with one draw routine picked by an else-if
 * chain. The shader-based and disappear routines end and restart the caller's batch with default
 * settings. ResetGraphics recreates the offscreen target, and Dispose drops the held references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine;

using Microsoft.Xna.Framework.Media;
using FloodedRenderEngine.Drawing;
using System.Net.Http;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.UI;
using System.IO.Compression;
using SharedClasses;

namespace Arranger
{
    /// <summary>
    /// The owner builds one instance per description string, calls Draw once per frame between
    /// SpriteBatch Begin and End, and calls Dispose when the layer is dropped.
    /// </summary>
    class PuzzleLayer : IDisposable
    {
        /// <summary>
        /// Null for avatar, shaderWater and particle layers. It holds one texture for a plain
        /// layer, two for a border (edge, then corner) and one per frame for an anim layer.
        /// </summary>
        Texture2D[] Texture = null;
        /// <summary>
        /// Current draw position; jump animations change it across frames, while Draw works on a
        /// local copy for all other offsets.
        /// </summary>
        Vector2 Position = Vector2.Zero;
        /// <summary>
        /// Parsed start position, kept so jump animations can snap back to or return toward the
        /// original X.
        /// </summary>
        Vector2 OrgPosition= Vector2.Zero;

        /// <summary>
        /// Keyed by the int value of AnimationType. A token whose type is already present is merged
        /// into the existing entry, so each type has at most one entry.
        /// </summary>
        public Dictionary<int,AnimationProperty> AnimationProperties = null;
        public LayerType LayerType = LayerType.texture;

        /// <summary>
        /// Direction flag for single-shot jumps: false heads for the parsed target X, true heads
        /// back to OrgPosition.X.
        /// </summary>
        private bool pingPongAnimBack = false;
        /// <summary>
        /// Index into the entry list of avatar animations; it wraps to 0 after the last one, so the
        /// entries repeat in order.
        /// </summary>
        private int currentAvatarAnimation = 0;
        /// <summary>
        /// Used only by freeFloat layers, where the constructor replaces it with the first int
        /// property; Draw moves and draws this many drops.
        /// </summary>
        int numberOfDrops = 256;


        /// <summary>
        /// Width and Height read Texture[0], so they only apply to layers that loaded at least one
        /// texture.
        /// </summary>
        public int Width
        {
            get { return this.Texture[0].Width; }
        }
        public int Height
        {
            get { return this.Texture[0].Height; }
        }


        /// <summary>
        /// Per-layer value chosen once between 0 and 1. It shifts the frequency and phase of the
        /// sideways sway, so floating layers built from the same string do not move in lockstep.
        /// </summary>
        private float randomFloat = 0f;
        /// <summary>
        /// The effect loaded by the constructor: Distortion for shaderWater, or the one picked by
        /// the animation-type chain.
        /// </summary>
        private Effect effectPost = null;
        /// <summary>
        /// Sum of the frame deltas passed to Draw, handed to the shader as fTimer; it only advances
        /// while the layer is drawn.
        /// </summary>
        private float effectTime = 0;
        /// <summary>
        /// Private copy of a scene template, set only for ps_steam, ps_smoke and ps_smokebig
        /// layers.
        /// </summary>
        private FloodedRenderEngine.SceneItems.ParticleEffect particleEffect = null;
        /// <summary>
        /// Full-puzzle-size offscreen target, created only for shaderWater layers.
        /// </summary>
        private RenderTarget2D effectRenderTarget = null;
        /// <summary>
        /// Displacement map loaded only when the layer has a water_refraction animation.
        /// </summary>
        private Texture2D effecttexture = null;
        /// <summary>
        /// Drop offsets relative to Position, each within the MaxSize rectangle; null unless
        /// freeFloat is set.
        /// </summary>
        private Vector2[] drops = null;


        /// <summary>
        /// Expects kind;x:y;animations;frame;frame..., where only the kind is required. For
        /// example, "anim;100:50;;a;b;c" loads frames Textures/Puzzles/a, b and c at (100,50). The
        /// empty animation field splits into one empty token, which is skipped.
        /// </summary>
        public PuzzleLayer(string _layerString, ContentManager _content)
        {
            AnimationProperties = new Dictionary<int, AnimationProperty>();

            // split layer info
            string[] layerStrings = _layerString.Split(';');
            // check if bool available (3)
            if (layerStrings.Length > 2)
            {
                // Each dash-separated token is parsed by AnimationProperty into a type plus int
                // and float property lists.
                string[] animTypes = layerStrings[2].Split('-');
                for (int i = 0; i < animTypes.Length; i++)
                {
                    // Skips the empty pieces that come from an empty field or from two dashes in a
                    // row.
                    if (animTypes[i] == null || animTypes[i].Length == 0) { continue; }
                    AnimationProperty anim = new AnimationProperty(animTypes[i]);

                    if (AnimationProperties.ContainsKey((int)anim.AnimationType))
                    {
                        // Only the first int property of a repeated type is appended. Listing a
                        // type several times therefore builds an int list, which the entry type
                        // uses as its sequence of avatar animations.
                        AnimationProperties[(int)anim.AnimationType].AddPropery(anim.PropertiesI[0]);
                    }
                    else
                    {
                        AnimationProperties.Add((int)anim.AnimationType, anim);
                    }
                }
            }



            // avatar
            if (layerStrings[0] == "avatar")
            {
                // Avatar layers load no texture; Draw takes the current texture from the avatar
                // object.
                LayerType = LayerType.avatar;
            }
            else if (layerStrings[0] == "shaderWater")
            {
                LayerType = LayerType.shader_Water;
                // shaderWater layers load no texture. Draw renders the whole puzzle image through
                // this effect into the offscreen target.
                effectPost = _content.Load<Effect>("Effects/Distortion");

                // The target matches PuzzleLayers.MaxSize, so the full puzzle image fits in it.
                // DiscardContents means nothing from earlier frames can be relied on.
                effectRenderTarget = new RenderTarget2D(DrawingManager.GraphicsDevice, PuzzleLayers.MaxSize.X, PuzzleLayers.MaxSize.Y, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            }
            else if (layerStrings[0] == "ps_steam")
            {
                // Settings are copied from the active scene's Steam template, so this layer plays
                // its own copy rather than the template instance. The smoke branches below differ
                // only in the template name.
                particleEffect = new FloodedRenderEngine.SceneItems.ParticleEffect();
                ((FloodedRenderEngine.SceneItems.ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("Steam")).CopyValuesTo(particleEffect);
                particleEffect.LoopMax = 0;
                particleEffect.Play();
                LayerType = LayerType.particlesystem;
            }
            else if (layerStrings[0] == "ps_smoke")
            {
                particleEffect = new FloodedRenderEngine.SceneItems.ParticleEffect();
                ((FloodedRenderEngine.SceneItems.ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("Smoke")).CopyValuesTo(particleEffect);
                particleEffect.LoopMax = 0;
                particleEffect.Play();

                LayerType = LayerType.particlesystem;
            }
            else if (layerStrings[0] == "ps_smokebig")
            {
                particleEffect = new FloodedRenderEngine.SceneItems.ParticleEffect();
                ((FloodedRenderEngine.SceneItems.ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("Smokebig")).CopyValuesTo(particleEffect);
                particleEffect.LoopMax = 0;
                particleEffect.Play();
                LayerType = LayerType.particlesystem;
            }
            else if (layerStrings[0] == "border")
            {
                // Draw uses Texture[0] as the stretched edge piece and Texture[1] as the corner
                // piece, which is mirrored into all four corners.
                LayerType = LayerType.border;
                Texture = new Texture2D[2];
                Texture[0] = _content.Load<Texture2D>("Textures/Puzzles/frame");
                Texture[1] = _content.Load<Texture2D>("Textures/Puzzles/frame_corner");
            }
            else if (layerStrings[0] == "anim")
            {
                LayerType = LayerType.anim;
                // Frame names start at the fourth field, so the position and animation fields must
                // be present, even if empty. With exactly three fields, no frame is loaded and tex
                // stays null in Draw.
                Texture = new Texture2D[layerStrings.Length - 3];
                for (int i = 0; i < this.Texture.Length; i++)
                {
                    Texture[i] = _content.Load<Texture2D>("Textures/Puzzles/" + layerStrings[3 + i]);
                }
            }
            else
            {
                // Any other kind is taken as the name of a single texture under Textures/Puzzles.
                Texture = new Texture2D[1];
                Texture[0] = _content.Load<Texture2D>("Textures/Puzzles/" + layerStrings[0]);
            }



            // Only the first matching type in this order loads an effect. For a shaderWater layer,
            // a match here replaces the Distortion effect loaded above.
            if (AnimationProperties.ContainsKey((int)AnimationType.gaussian_blur))
            {
                effectPost = _content.Load<Effect>("Effects\\GaussianBlur");
            }
            else if (AnimationProperties.ContainsKey((int)AnimationType.distortion))
            {
                effectPost = _content.Load<Effect>("Effects/Distortion");
            }
            else if (AnimationProperties.ContainsKey((int)AnimationType.water_refraction))
            {
                effectPost = _content.Load<Effect>("Effects/refraction");
                // The refraction effect needs a second texture, which it samples as
                // DisplacementSampler in Draw.
                effecttexture = _content.Load<Texture2D>("Textures/Effects/waterfall");
            }
            else if (AnimationProperties.ContainsKey((int)AnimationType.freeFloat))
            {
                //loads number of particles
                numberOfDrops = AnimationProperties[(int)AnimationType.freeFloat].PropertiesI[0];
                // The first int property of freeFloat gives the drop count; Draw reads the
                // direction and speed from the second and third.
                drops = new Vector2[numberOfDrops];
                //setup random locations
                for (int i = 0; i < drops.Length; i++ )
                {
                    // Every drop starts at a random point inside the MaxSize rectangle.
                    drops[i] = new Vector2(Randomizer.Integer(0, PuzzleLayers.MaxSize.X), Randomizer.Integer(0, PuzzleLayers.MaxSize.Y));
                }
            }

            // position control
            if (layerStrings.Length > 1)
            {
                string[] pos = layerStrings[1].Split(':');
                // Convert.ToSingle parses with the current culture. The field needs both parts, as
                // in "120:45".
                Position = new Vector2(Convert.ToSingle(pos[0]), Convert.ToSingle(pos[1]));
                // Kept for the jump animation, which resets or returns Position to this X.
                OrgPosition = Position;
            }
            // Drawn once here, so the sway pattern stays fixed for the layer's lifetime.
            this.randomFloat = RandomMath.RandomBetween(0f, 1f);
            this.pingPongAnimBack = false;


        }

        /// <summary>
        /// _elapsedTime is the frame delta used by jumps, freeFloat drops, particles and effect
        /// timers. Most other animations use GameSettings.Global.TotalElapsedTime, so their state
        /// depends on absolute time, not on how often Draw runs. The batch must be begun on entry,
        /// and it is left begun on every return path.
        /// </summary>
        public void Draw(float _elapsedTime, SpriteBatch _spriteBatch, Avatar _avatar)
        {
            // distort the whole puzzle picture
            if (LayerType == LayerType.shader_Water)
            {
                // Ends the caller's batch so the render target can change. The puzzle image drawn
                // so far is then run through the distortion into effectRenderTarget.
                _spriteBatch.End();
                DrawingManager.RenderTargetManager.SwitchTo(effectRenderTarget);
                effectTime += _elapsedTime;
                effectPost.Parameters["fTimer"].SetValue(effectTime);
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effectPost);

                this.effectPost.CurrentTechnique.Passes[0].Apply();
                _spriteBatch.Draw(GameplayScreen.puzzleTexture, Vector2.Zero, Color.White);
                _spriteBatch.End();
                // Switches back to the puzzle image, which must be a RenderTarget2D, and draws the
                // distorted copy over it.
                DrawingManager.RenderTargetManager.SwitchTo((RenderTarget2D)GameplayScreen.puzzleTexture);
                // Leaves a default batch open for the caller to End, then returns, so no other
                // animation applies to this layer.
                _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);
                _spriteBatch.Draw(effectRenderTarget, Vector2.Zero, Color.White);
                return;
            }

            // set pre defined variables
            Vector2 pos = this.Position;
            Vector2 scale = Vector2.One;
            float opacity = 1f;
            float rot = 0f;
            // Null when no texture was loaded (avatar, shaderWater, particle layers); each later
            // use checks for it or belongs to a layer type that has one.
            Texture2D tex = Texture != null && Texture.Length > 0 ? Texture[0] : null;
            Vector2 origin = Vector2.Zero;
            bool repeatX = false; bool repeatY = false;
            float repeatSpeedX = 0;
            float repeatSpeedY = 0;

            // only draw one picture for animation type none_last
            if (AnimationProperties.ContainsKey((int)AnimationType.none_last))
            {
                // The property is seconds per frame. Frames play forward and then backward without
                // repeating the end frames. With 4 frames the cycle length is 6: indices 0..5 fold
                // to 0,1,2,3,2,1. At animSpeed 0.5 and time 5.2 s, 10.4 % 6 = 4.4, giving index 4,
                // which folds to frame 2.
                float animSpeed = AnimationProperties[(int)AnimationType.none_last].PropertiesF[0];
                int pic = (int)(GameSettings.Global.TotalElapsedTime / animSpeed % (this.Texture.Length*2 -2));

                if (pic > Texture.Length -1)
                {
                    // Folds the backward half of the cycle: index 5 with 4 frames gives 3 - (5 -
                    // 3) = 1.
                    pic = ((Texture.Length-1) - (pic - (Texture.Length-1)));
                }

                tex = Texture[pic];
            }
            
            // load custom origin
            if (AnimationProperties.ContainsKey((int)AnimationType.origin))
            {
                // A custom origin from two int properties overrides the default texture centre; it
                // is also used for avatar and drop drawing.
                origin = new Vector2((float)AnimationProperties[(int)AnimationType.origin].PropertiesI[0], (float)AnimationProperties[(int)AnimationType.origin].PropertiesI[1]);
            }
            else if (tex != null)
            {
                origin = new Vector2(tex.Width*0.5f, tex.Height * 0.5f);
            }
            // start with predefined rotation
            if (AnimationProperties.ContainsKey((int)AnimationType.rotation))
            {
                // Base rotation in radians, as SpriteBatch expects; the later animations add to
                // it.
                rot = AnimationProperties[(int)AnimationType.rotation].PropertiesF[0];
            }

            // start with predefined scale
            if (AnimationProperties.ContainsKey((int)AnimationType.scale))
            {
                // One float gives a uniform scale on both axes.
                scale = new Vector2(AnimationProperties[(int)AnimationType.scale].PropertiesF[0]);
            }

            // draw character
            if (LayerType == LayerType.avatar)
            {
                // Queues the next avatar animation from the entry list only when the avatar's
                // queue is empty, so the entries play one after another in a loop.
                if (GameplayScreen.avatar.CountQueuedAnimations() == 0 && AnimationProperties.ContainsKey((int)AnimationType.entry))
                {
                    // quee next entry
                    GameplayScreen.avatar.CueueAnimation((AvatarAnimationType)AnimationProperties[(int)AnimationType.entry].PropertiesI[this.currentAvatarAnimation]);
                    this.currentAvatarAnimation++;
                    if (this.currentAvatarAnimation >= AnimationProperties[(int)AnimationType.entry].PropertiesI.Count)
                    {
                        this.currentAvatarAnimation = 0;
                    }
                }

                if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
                {
                    // Rotated puzzles turn the avatar a quarter turn counter-clockwise, replacing
                    // any base rotation.
                    rot = MathHelper.Pi / -2f;
                }

                // only draw if character is available
                if (_avatar != null)
                {
                    opacity *= _avatar.EnterAlpha;
                    // Passes the layer scale to the avatar, so follow_bone offsets are scaled the
                    // same way.
                    _avatar.Scale = scale;

                    tex = _avatar.GetTexture();
                }
            }

            // rotate
            if (AnimationProperties.ContainsKey((int)AnimationType.rotate_clock))
            {
                // 1 uses the hour, 2 the minute and 3 the second; any other value adds nothing.
                int clockType = AnimationProperties[(int)AnimationType.rotate_clock].PropertiesI[0];
                if (clockType == 1)
                {
                    // Hour runs 0 to 23, so 15 gives 1.25 turns, the same angle as 3 on a
                    // twelve-hour face.
                    rot += (DateTime.Now.Hour / 12f) * MathHelper.TwoPi;
                }
                else if (clockType == 2)
                {
                    rot += (DateTime.Now.Minute / 60f) * MathHelper.TwoPi;
                }
                else if (clockType == 3)
                {
                    rot += (DateTime.Now.Second / 60f) * MathHelper.TwoPi;
                }
            }

            // rotate
            if (AnimationProperties.ContainsKey((int)AnimationType.rotate))
            {
                // The float property is radians per second of total elapsed time.
                rot += GameSettings.Global.TotalElapsedTime * AnimationProperties[(int)AnimationType.rotate].PropertiesF[0];
            }

            // wiggle
            if (AnimationProperties.ContainsKey((int)AnimationType.wiggle))
            {
                float wiggleSpeed = AnimationProperties[(int)AnimationType.wiggle].PropertiesF[0];
                float wiggleAmount = AnimationProperties[(int)AnimationType.wiggle].PropertiesF[1];
                // pocket runs through 0..2 every 2/speed seconds. The first half eases from -0.5
                // to 0.5 and the second half eases back. The rotation therefore swings between
                // -0.5 and +0.5 times wiggleAmount.
                float pocket = GameSettings.Global.TotalElapsedTime * wiggleSpeed % 2;
                if (pocket < 1)
                {
                    rot += MathHelper.SmoothStep(-0.5f, 0.5f, pocket) * wiggleAmount;
                }
                else
                {
                    rot += MathHelper.SmoothStep(0.5f, -0.5f, pocket - 1) * wiggleAmount;
                }
            }

            // follow avatar bones
            if (AnimationProperties.ContainsKey((int)AnimationType.follow_bone))
            {
                // The first int property picks the bone. The offset uses the avatar's bone X and
                // negated Y, scaled by the avatar scale set earlier this frame.
                Vector3 boneOffset = _avatar.GetBonePosition(AnimationProperties[(int)AnimationType.follow_bone].PropertiesI[0]);
                Point boneCoefficent = new Point(1, 1);
                float boneX = boneOffset.X * boneCoefficent.X * _avatar.Scale.X;
                float boneY = (-boneOffset.Y) * boneCoefficent.Y * _avatar.Scale.Y;

                if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
                {
                    // With the avatar turned by rotate90, the bone axes are swapped and negated to
                    // match the rotated sprite.
                    boneX = (-boneOffset.Y) * boneCoefficent.X * _avatar.Scale.X;
                    boneY = (-boneOffset.X) * boneCoefficent.Y * _avatar.Scale.Y;
                }
                pos.Y += boneY;
                pos.X += boneX;
                opacity *= _avatar.EnterAlpha;
            }

            // jump
            if (AnimationProperties.ContainsKey((int)AnimationType.jump))
            {
                // Target X comes from the first int property and the speed from the second float
                // property; these are separate lists.
                float targetX = AnimationProperties[(int)AnimationType.jump].PropertiesI[0];
                float jumpSpeed = AnimationProperties[(int)AnimationType.jump].PropertiesF[1];
                bool single = false;
                // A third int property equal to 1 makes the jump go out and back, instead of
                // snapping to the start after each pass.
                if (AnimationProperties[(int)AnimationType.jump].PropertiesI.Count > 2 && AnimationProperties[(int)AnimationType.jump].PropertiesI[2] == 1)
                {
                    single = true;
                }
                if (single && this.pingPongAnimBack)
                {
                    // On the way back, a single-shot jump aims at the original X instead of the
                    // parsed target.
                    targetX = OrgPosition.X;
                }
                // jump right
                if (pos.X < targetX)
                {
                    // Position is changed here, unlike the local pos, so the jump carries across
                    // frames.
                    Position.X += jumpSpeed * _elapsedTime;

                    if (Position.X >= targetX)
                    {
                        if (single)
                        {
                            this.pingPongAnimBack = !this.pingPongAnimBack;
                        }
                        else
                        {
                            // A looping jump snaps back to the start as soon as it reaches or
                            // passes the target.
                            Position.X = OrgPosition.X;
                        }
                    }
                    // Copies the whole Position into pos, which discards any offset added to pos
                    // earlier in this call, such as follow_bone.
                    pos = Position;
                }
                    // jump left
                else if (pos.X > targetX)
                {
                    Position.X -= jumpSpeed * _elapsedTime;

                    if (Position.X <= targetX)
                    {
                        if (single)
                        {
                            this.pingPongAnimBack = !this.pingPongAnimBack;
                        }
                        else
                        {
                            Position.X = OrgPosition.X;
                        }
                    }
                    pos = Position;
                }
            }
            // jumbo
            if (AnimationProperties.ContainsKey((int)AnimationType.jumbo))
            {
                // The second float property is scaled by 1000: 0.06 gives a 60-pixel range, moving
                // pos between -30 and +30.
                float jumpSpeed = AnimationProperties[(int)AnimationType.jumbo].PropertiesF[0];
                float jumboHeight = AnimationProperties[(int)AnimationType.jumbo].PropertiesF[1]*1000;

                // A third int property of 1 bounces on Y; it is absent or any other value on X.
                int axis = AnimationProperties[(int)AnimationType.jumbo].PropertiesI.Count>2? AnimationProperties[(int)AnimationType.jumbo].PropertiesI[2]:0;
                
                // calulate jump height
                float jumpOffset = GameSettings.Global.TotalElapsedTime * jumpSpeed % 2;
                float jumbo = 0f;
                // Same eased back-and-forth as the wiggle: each half cycle takes 1/jumpSpeed
                // seconds.
                if (jumpOffset < 1)
                {
                    jumbo = MathHelper.SmoothStep(-0.5f, 0.5f, jumpOffset) * jumboHeight;
                }
                else
                {
                    jumbo = MathHelper.SmoothStep(0.5f, -0.5f, jumpOffset - 1) * jumboHeight;
                }
                if (axis == 1)
                {
                    pos.Y = pos.Y+ jumbo;
                }
                else
                {
                    pos.X = pos.X + jumbo;
                }
            }

            #region draw animation types

            // repeat Texture
            if (AnimationProperties.ContainsKey((int)AnimationType.repeatXYRandomStartSpeed))
            {
                float animSpeed = 0;
                float animSpeed2 = 0;
                float random1 = 0;
                float random2 = 0;

                // First float property scrolls along X and the optional second along Y; a speed of
                // 0 or less leaves that axis unrepeated.
                animSpeed = AnimationProperties[(int)AnimationType.repeatXYRandomStartSpeed].PropertiesF[0];
                if (AnimationProperties[(int)AnimationType.repeatXYRandomStartSpeed].PropertiesF.Count > 1)
                {
                    animSpeed2 = AnimationProperties[(int)AnimationType.repeatXYRandomStartSpeed].PropertiesF[1];
                }
                // random start offset?	
                if (animSpeed > 0)
                {
                    repeatX = true;
                    // Fraction of a texture width scrolled so far. For example, width 512, speed
                    // 0.1 and time 12.5 give 1.25 % 1 = 0.25, so pos.X = 128. The default draw
                    // then tiles from there.
                    repeatSpeedX = GameSettings.Global.TotalElapsedTime * animSpeed % 1;
                    pos.X = tex.Width * repeatSpeedX;
                }
                // random start offset?	
                if (animSpeed2 > 0)
                {
                    repeatY = true;
                    repeatSpeedY = GameSettings.Global.TotalElapsedTime * animSpeed2 % 1;
                    pos.Y = tex.Height * repeatSpeedY;
                }
			}

            if (AnimationProperties.ContainsKey((int)AnimationType.float_sinusway))
            {
                // ran lies in 0..2, so randX sways between -20 and +20 pixels at a per-layer
                // frequency.
                float ran = (float)Math.Sin((GameSettings.Global.TotalElapsedTime * (1.5f + this.randomFloat)) - this.randomFloat) + 1f;
                float randX = -20f + (ran * 40);
                // Moves upward over one MaxSize.Y every 10 seconds, with the float property as
                // phase. For example, time 3 and phase 0.1 give 0.2, which is -160 on an 800-high
                // area. C# % keeps the sign, so before the phase is reached the offset is
                // positive.
                float randY = ((GameSettings.Global.TotalElapsedTime * 0.1f) - AnimationProperties[(int)AnimationType.float_sinusway].PropertiesF[0]) % 1f * (float)(-PuzzleLayers.MaxSize.Y);
                if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
                {
                    // On rotated puzzles the sway and travel axes swap, so the travel runs along
                    // X.
                    randY = randX;
                    randX = ((GameSettings.Global.TotalElapsedTime * 0.1f) - AnimationProperties[(int)AnimationType.float_sinusway].PropertiesF[0]) % 1f * (float)(-PuzzleLayers.MaxSize.X);
                }
                pos.Y += randY;
                pos.X += randX;
            }
			// disappear.float down
            if (AnimationProperties.ContainsKey((int)AnimationType.float_out))
            {
                float ran = (float)Math.Sin((GameSettings.Global.TotalElapsedTime * (1.5f + this.randomFloat)) - this.randomFloat) + 1f;
                float randX = -20f + (ran * 40);
                // Travel span is the larger of the area height and the distance needed for the
                // texture to clear the bottom. While total time × 0.1 is below the phase, the
                // remainder is negative, which moves the layer upward instead.
                float randY = ((GameSettings.Global.TotalElapsedTime * 0.1f) - AnimationProperties[(int)AnimationType.float_out].PropertiesF[0]) % 1f * Math.Max(PuzzleLayers.MaxSize.Y, (PuzzleLayers.MaxSize.Y - pos.Y + tex.Height * 0.5f * scale.Y));
                if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
                {
                    randY = randX;
                    randX = ((GameSettings.Global.TotalElapsedTime * 0.1f) - AnimationProperties[(int)AnimationType.float_out].PropertiesF[0]) % 1f * Math.Max(PuzzleLayers.MaxSize.X, (PuzzleLayers.MaxSize.X - pos.X + tex.Width * 0.5f * scale.X));
                }
                pos.Y += randY;
                pos.X += randX;
                // only draw on screen
                if (pos.Y < -tex.Height * 0.5f * scale.Y)
                {
                    // Skips drawing while the layer sits entirely above the top edge.
                    return;
                }
            }

            
            // disappear.float down
            if (AnimationProperties.ContainsKey((int)AnimationType.float_out_rotate))
            {
                // Optional second float is the travel speed (default 0.1 per second); optional
                // third float scales the sway frequency.
                float animSpeed = 0.1f;
				if (AnimationProperties[(int)AnimationType.float_out_rotate].PropertiesF.Count >1)
				{
					animSpeed = AnimationProperties[(int)AnimationType.float_out_rotate].PropertiesF[1];
				}
				float speedScale = 1f;
                if (AnimationProperties[(int)AnimationType.float_out_rotate].PropertiesF.Count > 2)
                {
                    speedScale = AnimationProperties[(int)AnimationType.float_out_rotate].PropertiesF[2];
                }

                float ran = (float)Math.Sin((GameSettings.Global.TotalElapsedTime * ((1.5f + this.randomFloat) * speedScale)) - this.randomFloat) + 1f;
                float randX = -20f + (ran * 40);
                float randY = ((GameSettings.Global.TotalElapsedTime * animSpeed) - AnimationProperties[(int)AnimationType.float_out_rotate].PropertiesF[0]) % 1f * Math.Max(PuzzleLayers.MaxSize.Y, (PuzzleLayers.MaxSize.Y - pos.Y + tex.Height * 0.5f * scale.Y));
                if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
                {
                    randY = randX;
                    randX = ((GameSettings.Global.TotalElapsedTime * animSpeed) - AnimationProperties[(int)AnimationType.float_out_rotate].PropertiesF[0]) % 1f * Math.Max(PuzzleLayers.MaxSize.X, (PuzzleLayers.MaxSize.X - pos.X + tex.Width * 0.5f * scale.X));
                }
                // (2 - ran) × 0.5 lies in 0..1, so the tilt follows the sideways sway, up to one
                // radian.
                rot += (2f-ran)*0.5f;
                pos.Y += randY;
                pos.X += randX;
                // only draw on screen
                if (pos.Y < -tex.Height * 0.5f * scale.Y)
                {
                    return;
                }
            }

            // squirt
            if (AnimationProperties.ContainsKey((int)AnimationType.squirt))
            {
                // 5-second cycle. During the first 0.1 s, pocket runs 0..1 and the Y scale follows
                // |2p - 1|: it squashes from 1 to 0 and back to 1.
                float pocket = GameSettings.Global.TotalElapsedTime * 10f;
                pocket = pocket % 50;
                if (pocket < 1)
                {
                    scale.Y = scale.Y * Math.Abs((pocket * 2f) - 1);
                }
            }
            // squat
            if (AnimationProperties.ContainsKey((int)AnimationType.squat))
            {
                // 25-second cycle. For the first 0.5 s Y squashes from 1 to 0.5, holds until 19.5
                // s, then recovers over 0.5 s. For the last 5 s the scale is unchanged.
                float pocket = GameSettings.Global.TotalElapsedTime * 2f;
                pocket = pocket % 50;
                if (pocket < 40)
                {
                    if (pocket < 1)
                    {
                        scale.Y = scale.Y * (1 - pocket * 0.5f);
                    }
                    else if (pocket < 39)
                    {
                        scale.Y = scale.Y * 0.5f;
                    }
                    else
                    {
                        pocket = pocket - 39;
                        scale.Y = scale.Y * (0.5f + pocket * 0.5f);
                    }
                }
            }

            #endregion

            // special draw routines for unique animations 
            if (AnimationProperties.ContainsKey((int)AnimationType.distortion) && tex != null)
            {
                // The distortion is drawn at the screen origin with no tint, rotation or scale, so
                // pos, origin and opacity do not apply here.
                _spriteBatch.End();
                effectTime += _elapsedTime;
                effectPost.Parameters["fTimer"].SetValue(effectTime);
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effectPost);

                this.effectPost.CurrentTechnique.Passes[0].Apply();
                _spriteBatch.Draw(tex, Vector2.Zero, Color.White);
                _spriteBatch.End();
                _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);
                return;
            }
                // override old effect
            else if (AnimationProperties.ContainsKey((int)AnimationType.water_refraction) && tex != null)
            {
                _spriteBatch.End();
                AnimationProperty property = AnimationProperties[(int)AnimationType.water_refraction];

                // Each shader parameter falls back to a default when its float property is
                // missing.
                float waterOffsetSpeed = (property.PropertiesF.Count > 0) ? property.PropertiesF[0] : 0.1f;
                float waterOffsetSpeed2 = (property.PropertiesF.Count > 1) ? property.PropertiesF[1] : 0.1f;
                float waterStrength = (property.PropertiesF.Count > 2) ? property.PropertiesF[2] : 1.0f;
                float waterScale = (property.PropertiesF.Count > 3) ? property.PropertiesF[3] : 0.33f;


                // Scroll offsets wrap into 0..1. A negative speed gives a negative remainder,
                // which is shifted up by 1: speed -0.1 at time 3 gives -0.3, then 0.7.
                Vector2 waterOffset = new Vector2(
                    waterOffsetSpeed < 0 ? 1 + ((GameSettings.Global.TotalElapsedTime * waterOffsetSpeed) % 1f) : ((GameSettings.Global.TotalElapsedTime *waterOffsetSpeed) % 1f), 
                    waterOffsetSpeed2 < 0 ? 1 + ((GameSettings.Global.TotalElapsedTime *waterOffsetSpeed2) % 1f) : ((GameSettings.Global.TotalElapsedTime * waterOffsetSpeed2) % 1f));

                effectPost.Parameters["DisplacementScroll"].SetValue(waterOffset);
                effectPost.Parameters["DisplacementIntensity"].SetValue(waterStrength);
                effectPost.Parameters["DisplacementTexScale"].SetValue(waterScale);
                // The layer texture goes both to the effect's MainSampler and to SpriteBatch,
                // drawn with the full transform below.
                effectPost.Parameters["MainSampler"].SetValue(tex);

                Texture2D Effect_displacementMap = this.effecttexture;

                effectPost.Parameters["DisplacementSampler"].SetValue(Effect_displacementMap);

                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effectPost);

                _spriteBatch.Draw(tex, pos, new Rectangle(0, 0, tex.Width, tex.Height), Color.White * opacity, rot, origin, scale, SpriteEffects.None, 0);
                _spriteBatch.End();
                _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);
                return;
            }
            else if (AnimationProperties.ContainsKey((int)AnimationType.gaussian_blur) && tex != null)
            {
                _spriteBatch.End();

                // Selects the GaussianBlur technique by name; the effect must contain it.
                this.effectPost.CurrentTechnique = this.effectPost.Techniques["GaussianBlur"];

                // Radius from the first int property gives 2 × radius + 1 taps; the sigma divisor
                // stays fixed at 2.
                int gaussianBlurRadius = AnimationProperties[(int)AnimationType.gaussian_blur].PropertiesI[0];
                float gaussianBlurSigma = 2.0f;
                float[] weights = GetKernel(gaussianBlurRadius, gaussianBlurSigma);
                this.effectPost.Parameters["weights"].SetValue(weights);

                this.effectPost.Parameters["colorMapTexture"].SetValue(tex);

                // Offsets step one texel along X only, so this is a single horizontal blur pass.
                Vector2[] offsets = GetOffsetsHoriz(gaussianBlurRadius, tex.Width, tex.Height);
              this.effectPost.Parameters["offsets"].SetValue(offsets);

                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effectPost);

                this.effectPost.CurrentTechnique.Passes[0].Apply();
                _spriteBatch.Draw(
                    tex, pos, null, Color.White * opacity,
                    rot, origin, scale, SpriteEffects.None, 0.0f);

                _spriteBatch.End();
                _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);

                return;
            }
            else if (AnimationProperties.ContainsKey((int)AnimationType.freeFloat) && tex != null)
            {
                //gets number of drops, and speed
                int dir = AnimationProperties[(int)AnimationType.freeFloat].PropertiesI[1];
                // Direction is in degrees and speed in pixels per second, both taken from the int
                // properties.
                float speed = AnimationProperties[(int)AnimationType.freeFloat].PropertiesI[2];


                float angle = MathHelper.ToRadians(dir);
                // Y is negated for screen space, so 0° moves right and 90° moves up.
                Vector2 moveDir = new Vector2((float)Math.Cos(angle), -(float)Math.Sin(angle));
                Vector2 offset = Vector2.Zero;
                offset.X = moveDir.X * speed * _elapsedTime;
                offset.Y = moveDir.Y * speed * _elapsedTime;

                Rectangle area = new Rectangle(0, 0, PuzzleLayers.MaxSize.X, PuzzleLayers.MaxSize.Y);

                for (int i = 0; i < numberOfDrops; i++)
                {
                    // Drops are split into 8 depth layers by index. Drop 11 uses layer 3: speed ×
                    // 0.6, grey 160 and size 0.7.
                    int layer = i % movementFactors.Length;

                    this.drops[i] += offset * movementFactors[layer];

                    Color color = layerColors[layer];
                    float dropScale = scale.X * dropSize[layer];
                    Rectangle playArea = area;
                    // A drop leaving one side re-enters at the opposite side at a random point
                    // along that side.
                    if (this.drops[i].X < playArea.X)
                    {
                        this.drops[i].X = playArea.X + playArea.Width;
                        this.drops[i].Y = playArea.Y + Randomizer.Integer(0,playArea.Height);
                    }
                    if (this.drops[i].X > playArea.X + playArea.Width)
                    {
                        this.drops[i].X = playArea.X;
                        this.drops[i].Y = playArea.Y + Randomizer.Integer(0, playArea.Height);
                    }

                    if (this.drops[i].Y < playArea.Y)
                    {
                        this.drops[i].X = playArea.X + Randomizer.Integer(0, playArea.Width);
                        this.drops[i].Y = playArea.Y + playArea.Height;
                    }
                    if (this.drops[i].Y > playArea.Y + playArea.Height)
                    {
                        this.drops[i].X = playArea.X + Randomizer.Integer(0, playArea.Width);
                        this.drops[i].Y = playArea.Y;
                    }
                    // Drops are drawn relative to Position, not pos, so animation offsets computed
                    // above do not move them.
                    _spriteBatch.Draw(tex, this.Position + this.drops[i], null, color, 0.0f, origin, dropScale, SpriteEffects.None, 0.0f);
                }
                return;
            }
            else if (LayerType == LayerType.particlesystem)
            {
                // We have to change the original layer of particle effect
                particleEffect.Position = pos;
                // The particle effect is updated here with the frame delta, so it only advances
                // while the layer is drawn.
                particleEffect.Update(_elapsedTime);
                particleEffect.Draw(_elapsedTime, _spriteBatch);
                return;
            }
            else if (LayerType == LayerType.border)
            {
                Texture2D corner = Texture[1];

                // One corner image is mirrored into all four corners. Each origin is set to the
                // image corner that touches the screen corner.
                _spriteBatch.Draw(corner, new Vector2(0), null, Color.White * opacity, 0f, Vector2.Zero, 1, SpriteEffects.None, 0);
                _spriteBatch.Draw(corner, new Vector2(PuzzleLayers.MaxSize.X, 0), null, Color.White * opacity, 0f, new Vector2(corner.Width, 0), 1, SpriteEffects.FlipHorizontally, 0);
                _spriteBatch.Draw(corner, new Vector2(PuzzleLayers.MaxSize.X, PuzzleLayers.MaxSize.Y), null, Color.White * opacity, 0.0f, new Vector2(corner.Width, corner.Height), 1, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, 0);
                _spriteBatch.Draw(corner, new Vector2(0, PuzzleLayers.MaxSize.Y), null, Color.White * opacity, 0.0f, new Vector2(0, corner.Height), 1, SpriteEffects.FlipVertically, 0);

                // Edges stretch the edge texture along its Y axis to fill the gap between corners;
                // the top and bottom edges are rotated a quarter turn to lie horizontally.
                _spriteBatch.Draw(tex, new Vector2(corner.Width, 0), null, Color.White * opacity, MathHelper.Pi / 2, new Vector2(0, 1), new Vector2(1, PuzzleLayers.MaxSize.X - corner.Width * 2), SpriteEffects.None, 0);
                _spriteBatch.Draw(tex, new Vector2(PuzzleLayers.MaxSize.X, corner.Height), null, Color.White * opacity, 0.0f, new Vector2(tex.Width, 0), new Vector2(1, PuzzleLayers.MaxSize.Y - corner.Height * 2), SpriteEffects.FlipHorizontally, 0);
                _spriteBatch.Draw(tex, new Vector2(corner.Width, PuzzleLayers.MaxSize.Y), null, Color.White * opacity, MathHelper.Pi / 2, new Vector2(tex.Width, 1), new Vector2(1, PuzzleLayers.MaxSize.X - corner.Width * 2), SpriteEffects.FlipHorizontally, 0);
                _spriteBatch.Draw(tex, new Vector2(0, corner.Width), null, Color.White * opacity, 0.0f, new Vector2(0), new Vector2(1, PuzzleLayers.MaxSize.Y - corner.Height * 2), SpriteEffects.None, 0);
                return;
            }
            else if (AnimationProperties.ContainsKey((int)AnimationType.disappear) && tex != null)
            {
                // Cycle of transitionSpeed plus delaySpeed seconds. During the first
                // transitionSpeed seconds this branch draws nothing, and because it sits in the
                // else-if chain the default draw is skipped too.
                float transitionSpeed = AnimationProperties[(int)AnimationType.disappear].PropertiesF[0];
                float delaySpeed = AnimationProperties[(int)AnimationType.disappear].PropertiesF[1];
                float pocket = GameSettings.Global.TotalElapsedTime;
                pocket = pocket % (transitionSpeed + delaySpeed);
                if (pocket > transitionSpeed)
                {
                    float darknessTimer = pocket - transitionSpeed;
                    // Maps the delay part to 0..2 and folds it into a 0→1→0 triangle, then eases
                    // it. For transition 2, delay 4 and time 11: 11 % 6 = 5, 3 × 0.5 = 1.5, folds
                    // to 0.5, eases to 0.5.
                    darknessTimer = (2 / delaySpeed) * darknessTimer;
                    if (darknessTimer > 1) { darknessTimer = 2 - darknessTimer; }
                    darknessTimer = MathHelper.SmoothStep(0, 1, darknessTimer);

                    float rotateSpeed = AnimationProperties[(int)AnimationType.disappear].PropertiesF[2];

                    float flashScale = scale.X * darknessTimer;
                    // Two copies spin in opposite directions at the third float property's speed.
                    // The first is drawn in the caller's batch at 1.2× size, the second additively
                    // at normal size, both at Position.
                    _spriteBatch.Draw(tex, Position, null, Color.White * darknessTimer, -rotateSpeed * GameSettings.Global.TotalElapsedTime, origin, flashScale * 1.2f, SpriteEffects.None, 0);

                    _spriteBatch.End();
                    _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null);
                    _spriteBatch.Draw(tex, Position, null, Color.White * darknessTimer, rotateSpeed * GameSettings.Global.TotalElapsedTime, origin, flashScale, SpriteEffects.None, 0);
                    _spriteBatch.End();
                    _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);

                    return;
                }
            }
            // default draw
            else if (tex != null)
            {
                // repeat texture horizontal OR vertical OR both
                if (repeatX || repeatY)
                {
                    // Tiles the texture across the area from the scrolled start, drawing columns
                    // of tiles and clipping each tile's source rectangle at the edges.
                    float resPosX = pos.X;
                    float resPosY = pos.Y;

                    // start position of content is left upper corner 
                    if (repeatX)
                    {
                        origin.X = 0;
                        // Starts one texture width before the scrolled offset, so the gap at the
                        // left is covered. With pos.X 128 and width 512 at scale 1, tiling starts
                        // at -384.
                        resPosX = (pos.X - tex.Width) *scale.X;
                    }
                    if (repeatY)
                    {
                        origin.Y = 0;
                        resPosY = (pos.Y - tex.Height) * scale.Y;
                    }
                    // save default y
                    float defaultY = resPosY;
                    // stop ends the column loop and stopY the row loop. Without repeat on an axis,
                    // each loop draws exactly one pass.
                    bool stop = false;
                    bool stopY = false;
                    Rectangle rec = new Rectangle(0, 0, tex.Width, tex.Height);
                    // repeat X
                    while (!stop)
                    {
                        // set start posY
                        resPosY = defaultY;
                        stopY = false;
                        rec.Width = tex.Width;
                        rec.X = 0;
                        float posx_copy = resPosX;
                        if (repeatX)
                        {
                            // Trims the tile's width to what still fits before the right edge, in
                            // texture pixels.
                            rec.Width = Math.Min(rec.Width, (int)(((PuzzleLayers.MaxSize.X +1) - resPosX) / scale.X));
                        }
                        // left out part for second start
                        if (resPosX < 1)
                        {
                            // Crops the off-screen left part from the source rectangle. At -384
                            // this gives x = -383, a source from 383 with width 129, drawn at -1;
                            // the next tile starts at 128.
                            int x = (int)((resPosX+1) / scale.X);
                            rec.Width += x;
                            rec.X -= x;
                            posx_copy -= (x*scale.X);
                        }
                        // repeat Y
                        while (!stopY)
                        {
                            rec.Height = tex.Height;
                            rec.Y = 0;
                            float posx_copyY = resPosY;
                            if (repeatY)
                            {
                                // Same vertical trim as for X: the height is cut to what fits
                                // above the bottom edge.
                                rec.Height = Math.Min(rec.Height, (int)(((PuzzleLayers.MaxSize.Y+1) - resPosY) / scale.Y));
                            }
                            // left out part for second start
                            if (resPosY < 1)
                            {
                                // Crops the part above the top edge from the source rectangle and
                                // shifts the draw point by the same amount.
                                rec.Height += (int)(resPosY / scale.Y);
                                rec.Y -= (int)(resPosY / scale.Y);
                                posx_copyY -= (int)resPosY;
                            }
                            // Origin was zeroed on repeated axes, so each tile's top-left lands at
                            // the computed point.
                            _spriteBatch.Draw(tex, new Vector2(posx_copy, posx_copyY), rec, Color.White * opacity, rot, origin, scale, SpriteEffects.None, 0);
                            resPosY += (int)(tex.Height * scale.Y);
                            // End repeatY
                            if (resPosY >= PuzzleLayers.MaxSize.Y || !repeatY)
                            {
                                stopY = true;
                            }
                        }
                        // Steps are truncated to whole pixels, so tiles stay on integer positions.
                        resPosX += (int)(tex.Width * scale.X);
                        // End repeatX
                        if (resPosX >= PuzzleLayers.MaxSize.X || !repeatX)
                            stop = true;
                    }
                }
                // no repeat
				else
				{
                    // Plain draw with every transform collected above.
                    _spriteBatch.Draw(tex, pos, null, Color.White * opacity, rot, origin, scale, SpriteEffects.None, 0);
                }
            }
        }


        /// <summary>
        /// Calculates an array of values that when supplied into a pixel shader compute a horizontal gaussian blur.
        /// </summary>
        private Vector2[] GetOffsetsHoriz(int _radius, float _textureWidth, float _textureHeight)
        {
            Vector2[] offsets = null;
            int radius = _radius;
            float textureWidth = _textureWidth;
            float textureHeight = _textureHeight;
            offsets = null;
            // One horizontal offset per tap: 2 × radius + 1 entries, centred at index radius.
            offsets = new Vector2[radius * 2 + 1];
            Vector2[] offsets1 = null;
            offsets1 = new Vector2[radius * 2 + 1];
            int i = 0;
            // Texel size in texture coordinates: a width of 256 gives steps of 1/256, so radius 4
            // spans -4/256 to 4/256.
            float tu = 1.0f / textureWidth;
            float tv = 1.0f / textureHeight;
            for (int x = -radius; x <= radius; x++)
            {
                i = x + radius;
                offsets[i] = new Vector2(x * tu, 0.0f);
                offsets1[i] = new Vector2(0.0f, x * tv);
            }
            return offsets;
        }

        /// <summary>
        /// Calculates an array of gaussian blur coefficients.
        /// </summary>
        private float[] GetKernel(int _radius, float _amount)
        {
            float[] kernel;
            int radius = _radius;
            float amount = _amount;
            kernel = null;
            kernel = new float[radius * 2 + 1];

            // Sigma is the radius divided by the amount: radius 4 and amount 2 give sigma 2.
            float sigma = radius / amount;

            float twoSigmaSquare = 2.0f * sigma * sigma;
            float sigmaRoot = (float)Math.Sqrt(twoSigmaSquare * Math.PI);
            float total = 0.0f;
            float distance = 0.0f;
            int index = 0;
            for (int x = -radius; x <= radius; ++x)
            {
                distance = x * x;
                index = x + radius;
                // Gaussian weight for tap distance x. The centre tap is largest, and weights fall
                // off symmetrically.
                kernel[index] = (float)Math.Exp(-distance / twoSigmaSquare) / sigmaRoot;
                total += kernel[index];
            }
            // Normalizes so the weights add up to 1, which keeps the blurred image's brightness
            // unchanged.
            for (int i = 0; i < kernel.Length; i++)
                kernel[i] /= total;
            return kernel;
        }

        /// <summary>
        /// Recreates offscreen render targets.
        /// </summary>
        public void ResetGraphics()
        {
            // Only shaderWater layers own a target, so other layers are untouched. The new target
            // keeps the MaxSize dimensions.
            if (this.effectRenderTarget != null)
            {
                this.effectRenderTarget.Dispose();
                this.effectRenderTarget = null;
                this.effectRenderTarget = new RenderTarget2D(DrawingManager.GraphicsDevice, PuzzleLayers.MaxSize.X, PuzzleLayers.MaxSize.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);
            }
        }

        /// <summary>
        /// Effects and textures come from the content manager, so their references are only
        /// cleared here; the particle effect is stopped, not disposed.
        /// </summary>
        public void Dispose()
        {
            // Only the render target is created by this class, so it is the only resource disposed
            // here.
            if (effectRenderTarget != null)
            {
                this.effectRenderTarget.Dispose();
                this.effectRenderTarget = null;
            }
            if (effectPost != null)
            {
                this.effectPost = null;
            }
            if (particleEffect != null)
            {
                // Stops playback before dropping the reference.
                particleEffect.Stop();
                particleEffect = null;
            }
            if (this.drops != null)
            {
                this.drops = null;
            }
            // Clears each slot before dropping the array; Width and Height must not be read
            // afterwards.
            if (this.Texture != null)
            {
                for (int i = 0; i < Texture.Length; i++)
                {
                    Texture[i] = null;
                }
                this.Texture = null;
            }
        }

        /// <summary>
        /// used for free float animation
        /// </summary>
        static readonly Color[] layerColors = new Color[] {
            new Color(255,255,255,255),
            new Color(216,216,216,216),
            new Color(192,192,192,192),
            new Color(160,160,160,160),
            new Color(128,128,128,128),
            new Color(96,96,96,96),
            new Color(64,64,64,64),
            new Color(32,32,32,32)
        };

        //used for free float movement speed
        static readonly float[] movementFactors = new float[]
        {
            0.9f,0.8f, 0.7f, 0.6f, 0.5f, 0.4f, 0.3f, 0.2f
        };

        //used for free float size
        static readonly float[] dropSize = new float[]
        {
            1f,0.9f,0.8f, 0.7f, 0.6f, 0.5f, 0.4f, 0.3f
        };

    }
}
