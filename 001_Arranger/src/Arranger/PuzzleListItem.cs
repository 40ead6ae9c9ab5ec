/*
 * Describes one puzzle entry whose plain properties are XML-serialisable, while ThumbTexture and
 * SavedPuzzle are excluded and filled in at run time. Load computes the tile grid from the texture
 * and tile sizes, creates a SavedPuzzle for it, and looks up the thumbnail rectangle in the menu
 * material. It then has the SavedPuzzle refresh itself from this item through UpdateValues. Clone
 * copies every field into a new item.
 */
using System;
using System.Xml.Serialization;
using SharedClasses;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine.Drawing;

namespace Arranger
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class PuzzleListItem : ICloneable
    {
        #region Properties

        string name = null;
        string printName = null;
        string textures = null;
        int[] tileSize = null;
        int[] textureSize = null;

        /// <summary>
        /// Compared with PuzzleOptionType.rotate90 in Load to decide whether the grid is
        /// transposed.
        /// </summary>
        int puzzleOption = 0;

        long[] medalMaxTime = null;

        int leaderboardID;

        Rectangle thumbTexture;

        SavedPuzzle savedPuzzle = null;
        #endregion

        #region Public Properties

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string PrintName
        {
            get { return printName; }
            set { printName = value; }
        }

        public string Textures
        {
            get { return textures; }
            set { textures = value; }
        }

        public int[] TileSize
        {
            get { return tileSize; }
            set { tileSize = value; }
        }

        public int[] TextureSize
        {
            get { return textureSize; }
            set { textureSize = value; }
        }

        public Int32 PuzzleOption
        {
            get { return puzzleOption; }
            set { puzzleOption = value; }
        }

        public long[] MedalMaxTime
        {
            get { return medalMaxTime; }
            set { medalMaxTime = value; }
        }

        public int LeaderboardID
        {
            get { return leaderboardID; }
            set { leaderboardID = value; }
        }

        [XmlIgnore]
        public Rectangle ThumbTexture
        {
            get { return thumbTexture; }
            set { thumbTexture = value; }
        }

        [XmlIgnore]
        public SavedPuzzle SavedPuzzle
        {
            get { return savedPuzzle; }
            set { savedPuzzle = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The arrays are copied by reference, so changing an element of TileSize, TextureSize or
        /// MedalMaxTime in the clone also changes the original.
        /// </summary>
        public object Clone()
        {
            PuzzleListItem clonedPuzzle = new PuzzleListItem();
            clonedPuzzle.name = this.Name;
            clonedPuzzle.printName = this.PrintName;
            clonedPuzzle.medalMaxTime = this.MedalMaxTime;
            clonedPuzzle.tileSize = this.TileSize;
            clonedPuzzle.textureSize = this.TextureSize;
            clonedPuzzle.puzzleOption = this.PuzzleOption;
            clonedPuzzle.savedPuzzle = this.SavedPuzzle;
            clonedPuzzle.thumbTexture = this.ThumbTexture;
            clonedPuzzle.leaderboardID = this.LeaderboardID;
            clonedPuzzle.textures = this.Textures;

            return clonedPuzzle;
        }

        public void Load(ContentManager contentManager)
        {
            // Integer division drops partial tiles; for example, a 1024x768 texture with 128x128
            // tiles gives an 8x6 grid. TextureSize and TileSize each need two entries, and the
            // tile sizes must be non-zero.
            int tilesX = textureSize[0] / tileSize[0];
            int tilesY = textureSize[1] / tileSize[1];

            // Size of the puzzle
            Point puzzleSize = new Point(tilesX, tilesY);

            // Option 1 swaps width and height
            if (puzzleOption == (int)PuzzleOptionType.rotate90)
            {
                // A rotated puzzle swaps the grid, so the 8x6 example becomes 6x8.
                puzzleSize = new Point(tilesY, tilesX);
            }

            // Create our component
            savedPuzzle = new SavedPuzzle(name, puzzleSize);

            // Load thumb texture
            thumbTexture = (GameSettings.Global.MenuMaterial.GetTileByName(Name + "_ico")).SourceRectangle;

            // Must run after savedPuzzle is assigned above, because UpdateValues calls into it.
            UpdateValues();

        }

        /// <summary>
        /// Dereferences savedPuzzle, so it requires that Load has run or that SavedPuzzle has been
        /// set.
        /// </summary>
        public void UpdateValues()
        {
            savedPuzzle.UpdateValues(this);
        }

        #endregion

    }
}
