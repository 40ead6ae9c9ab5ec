// Stands in for the maker's render engine (namespace FloodedRenderEngine.SceneItems): a plain
// particle effect that draws nothing and stops playing once its life is over.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine.SceneItems
{
    public class ParticleType
    {
        public int TotalParticleCount;
        public int FreeParticleCount;
    }

    public class ParticleEmitter
    {
        public List<ParticleType> ParticleTypes { get; } = new List<ParticleType> { new ParticleType() };
    }

    public class ParticleEffect : SceneItem
    {
        /// <summary>
        /// Seconds one pass of the effect lasts.
        /// </summary>
        private float life = 1.5f;
        private float age;

        public int Layer { get; set; }

        /// <summary>
        /// Passes to play before stopping; 0 plays until stopped.
        /// </summary>
        public int LoopMax { get; set; } = 1;

        public bool IsPlaying { get; private set; }

        public ParticleEmitter Emitter { get; private set; } = new ParticleEmitter();

        /// <summary>
        /// Copies the template's settings; the copy keeps its own emitter.
        /// </summary>
        public void CopyValuesTo(ParticleEffect target)
        {
            target.Position = Position;
            target.Layer = Layer;
            target.LoopMax = LoopMax;
            target.life = life;
            target.Emitter = new ParticleEmitter();
        }

        /// <summary>
        /// The plain effect has no particle textures to load.
        /// </summary>
        public void LoadMaterials(ContentManager content)
        {
        }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Reset()
        {
            age = 0f;
        }

        public override void Update(float elapsedTime)
        {
            if (!IsPlaying)
            {
                return;
            }

            age += elapsedTime;
            if (LoopMax > 0 && age >= life * LoopMax)
            {
                IsPlaying = false;
            }
        }

        /// <summary>
        /// No particles are drawn.
        /// </summary>
        public void Draw(float elapsedTime)
        {
        }

        /// <summary>
        /// No particles are drawn.
        /// </summary>
        public void Draw(float elapsedTime, SpriteBatch spriteBatch)
        {
        }
    }
}
