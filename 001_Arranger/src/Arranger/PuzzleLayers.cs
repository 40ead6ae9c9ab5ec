/*
 * Builds a list of puzzle layers from a pipe-separated string, creating one PuzzleLayer per field
 * with the given content manager. It also records whether any layer is an avatar layer and tracks
 * the largest width and height among texture layers.
 */
using System.Collections.Generic;
//
using SharedClasses;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
//
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

namespace Arranger
{
    class PuzzleLayers : List<PuzzleLayer>
    {
        #region Properties

        public bool ContainsAvatarLayer;

        /// <summary>
        /// MaxSize is static, so every construction resets it and the most recently built list
        /// decides its value. Width and height may come from different layers: layers of 800x300
        /// and 400x600 give 800x600.
        /// </summary>
        public static Point MaxSize;

        #endregion

        #region Constructor

        public PuzzleLayers(string _layersString, ContentManager _content)
        {
            ContainsAvatarLayer = false;

            string[] theLayers = _layersString.Split('|');

            MaxSize = Point.Zero;

            foreach (string le in theLayers)
            {
                PuzzleLayer newLayer = new PuzzleLayer(le, _content);

                if (newLayer.LayerType == LayerType.avatar)
                {
                    ContainsAvatarLayer = true;
                }
                else if (newLayer.LayerType == LayerType.texture)
                {
                    if (MaxSize.X < newLayer.Width)
                        MaxSize.X = newLayer.Width;
                    if (MaxSize.Y < newLayer.Height)
                        MaxSize.Y = newLayer.Height;
                }

                this.Add(newLayer);
            }

        }
        #endregion
    }
}
