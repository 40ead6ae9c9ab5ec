using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
//
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine;
//

namespace Arranger
{
    /// <summary>
    /// Pool of fireworks: finished ones are reused instead of dropping them, so the list only grows
    /// to the largest number active at one time.
    /// </summary>
    public class FireWorks
    {
        List<FireWork> fireWorks;

        public FireWorks()
        {
            fireWorks = new List<FireWork>();
        }

        /// <summary>
        /// Adds fireworks to a specific position.
        /// If position == Vector2.Zero, the fireworks will be launched from a random position.
        /// </summary>
        /// <param name="position"></param>
        public void AddParticle(Vector2 position)
        {
            foreach (FireWork fw in fireWorks)
            {
                if (!fw.Active)
                {
                    // Reuses the first idle firework; a new one is added only when all are active.
                    fw.Reset(position);
                    return;
                }
            }
            // If we're here, it was not created
            fireWorks.Add(new FireWork(position));
        }

        /// <summary>
        /// Deactivates all without removing them, so they stay available for reuse.
        /// </summary>
        public void Reset()
        {
            foreach (FireWork fw in fireWorks)
            {
                fw.Active = false;
            }
        }

        public void Update(float elapsedTime)
        {
            foreach (FireWork fw in fireWorks)
            {
                if (fw.Active)
                    fw.Update(elapsedTime);
            }
        }

        public void Draw(float elapsedTime)
        {
            foreach (FireWork fw in fireWorks)
            {
                if (fw.Active)
                    fw.Draw(elapsedTime);
            }
        }
    }
}
