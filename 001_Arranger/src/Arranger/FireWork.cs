/*
 * Simulates one firework rocket that rises from a launch point while drifting sideways. When its
 * animation value reaches 1, it triggers an explosion particle effect copied from the active
 * scene's "CarExplosion" template. Reset reinitialises every field so an owner can reuse
 * instances. Active becomes false once the effect has stopped playing and its first particle type
 * has no particles in use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
//
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine;
using SharedClasses;
//

namespace Arranger
{
    class FireWork
    {
        bool active;
        bool wantsToDie;

        Vector2 position;

        float animPosition;
        float direction;
        float burnSpeed;

        Color color;

        ParticleEffect explosionParticleEffect;

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public FireWork(Vector2 position)
        {
            Reset(position);
        }

        public void Reset(Vector2 position)
        {
            // A zero position requests a random launch point on the bottom edge, between 16% and
            // 87.5% of the screen width.
            if (position == Vector2.Zero)
            {
                this.position = new Vector2(RandomMath.RandomBetween(GameSettings.Global.screenResolution.X * 0.16f, GameSettings.Global.screenResolution.X * 0.875f), GameSettings.Global.screenResolution.Y);
            }
            else
            {
                this.position = position;
            }
            this.active = true;
            this.wantsToDie = false;
            
            // A fresh effect is built on each reset from the template's values and kept stopped
            // until the rocket bursts.
            explosionParticleEffect = new ParticleEffect();
            ((ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("CarExplosion")).CopyValuesTo(explosionParticleEffect);
            explosionParticleEffect.Layer = 1;
            explosionParticleEffect.Stop();

            color = new Color((Byte)RandomMath.Random.Next(0, 256), (Byte)RandomMath.Random.Next(0, 256), (Byte)RandomMath.Random.Next(0, 256), (Byte)255);

            direction = RandomMath.RandomBetween(-1, 1);

            this.burnSpeed = RandomMath.RandomBetween(0.5f, 1f);
            this.animPosition = 0f;
        }
        
        public void Update(float elapsedTime)
        {
            // Rocket here
            if (!wantsToDie)
            {

                // animPosition climbs from 0 to 1 at burnSpeed per second, so with burnSpeed 0.5
                // to 1 the rocket rises for 1 to 2 seconds. It also scales the sideways drift, so
                // the path bends further the longer it burns.
                this.animPosition += (burnSpeed * elapsedTime);
                this.animPosition = Math.Min(1, animPosition);

                this.position.Y -= (elapsedTime * (GameSettings.Global.screenResolution.Y * 0.46f));
                this.position.X += ((elapsedTime * (GameSettings.Global.screenResolution.X * 0.1f)) * direction * animPosition);

                // The exact comparison works because the Math.Min clamp sets the value to exactly
                // 1.
                if (animPosition == 1)
                {
                    explosionParticleEffect.Position = this.position;
                    explosionParticleEffect.Reset();
                    explosionParticleEffect.Play();
                    wantsToDie = true;

                    return;
                }
            }
                // Explosion here
            else
            {
                // Keeps updating while the effect plays, or while the first particle type still
                // has live particles (total count above free count), so the burst can fade out
                // fully.
                if (explosionParticleEffect.IsPlaying || explosionParticleEffect.Emitter.ParticleTypes[0].TotalParticleCount > explosionParticleEffect.Emitter.ParticleTypes[0].FreeParticleCount)
                {
                    explosionParticleEffect.Update(elapsedTime);
                }
                else
                {
                    explosionParticleEffect.Stop();
                    active = false;
                }

            }
        }

        public void Draw(float elapsedTime)
        {
            // Only the explosion is drawn, so nothing is rendered while the rocket is rising.
            if(wantsToDie)
                explosionParticleEffect.Draw(elapsedTime);
        }
    }
}
