// Stands in for the maker's render engine (namespace FloodedRenderEngine): the scene item base,
// the scene and its manager, the core update/render entry points and the random helper.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;

namespace FloodedRenderEngine
{
    /// <summary>
    /// Base of cameras and particle effects: a position and a per-frame update.
    /// </summary>
    public class SceneItem
    {
        public Vector2 Position { get; set; }

        public virtual void Update(float elapsedTime)
        {
        }
    }

    /// <summary>
    /// Holds named template items. The scene file is not read, so a plain particle template is
    /// made for each name the first time it is asked for.
    /// </summary>
    public class FloodedScene
    {
        private readonly Dictionary<string, SceneItem> templates = new Dictionary<string, SceneItem>();

        public SceneItem GetTemplateItem(string name)
        {
            lock (templates)
            {
                SceneItem item;
                if (!templates.TryGetValue(name, out item))
                {
                    item = new ParticleEffect();
                    templates.Add(name, item);
                }
                return item;
            }
        }
    }

    public static class SceneManager
    {
        public static FloodedScene ActiveScene { get; set; }
    }

    public static class FloodedCore
    {
        /// <summary>
        /// The scene holds only templates, which do not change over time.
        /// </summary>
        public static void Update(float elapsedTime)
        {
        }

        /// <summary>
        /// The scene holds only templates, which are never drawn.
        /// </summary>
        public static void DrawScene(GraphicsDevice graphicsDevice, float elapsedTime, FloodedScene scene)
        {
        }

        /// <summary>
        /// Draws everything queued through DrawingManager this frame into the bound target.
        /// </summary>
        public static void Render()
        {
            DrawingManager.Render();
        }
    }

    public static class Randomizer
    {
        /// <summary>
        /// A random integer from min (inclusive) to max (exclusive).
        /// </summary>
        public static int Integer(int min, int max)
        {
            return Random.Shared.Next(min, Math.Max(min, max));
        }
    }
}
