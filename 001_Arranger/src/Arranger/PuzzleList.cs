using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Arranger
{
    /// <summary>
    /// A list of puzzles which can be loaded from XML.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class PuzzleList : ICloneable
    {
        #region Properties

        /// <summary>
        /// Puzzle items in the list.
        /// </summary>
        private List<PuzzleListItem> puzzleItems;

        public List<PuzzleListItem> PuzzleItems
        {
            get { return puzzleItems; }
            set { puzzleItems = value; }
        }

        #endregion

       
        #region Clone method

        /// <summary>
        /// Creates and returns a new PuzzleList that shares the same
        /// item collection as the original.
        /// </summary>
        public object Clone()
        {
            // Shallow copy: both lists share one item collection, so changes to items show up in
            // both.
            PuzzleList copy = new PuzzleList();
            copy.PuzzleItems = PuzzleItems;

            return copy;
        }

        #endregion

        
        #region Constructor

        public PuzzleList()
        {
            puzzleItems = new List<PuzzleListItem>();
        }

        /// <summary>
        /// Creates a PuzzleList from the XML file of the specified name.
        /// </summary>
        /// <param name="puzzleListName">Name of the puzzle list file.</param>
        public PuzzleList(ContentManager contentManager, string puzzleListName)
        {
            // Resolves to Content/Textures/Puzzles/<name>.xml in the Android assets; a missing
            // file makes Assets.Open throw.
            var path = "Content/Textures/Puzzles/" + puzzleListName + ".xml";

            XmlSerializer serializer = new XmlSerializer(typeof(List<PuzzleListItem>));

            using (Stream stream = Microsoft.Xna.Framework.Game.Activity.Assets.Open(path))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                puzzleItems = (List<PuzzleListItem>)serializer.Deserialize(reader);

                foreach (PuzzleListItem puzzle in puzzleItems)
                {
                    // Items load content one by one; an exception in any item aborts the
                    // constructor.
                    puzzle.Load(contentManager);
                }

                reader.Close();
            }
        }

        #endregion

        #region Custom methods

        /// <summary>
        /// Gets a puzzle by name from the list. Returns null if no puzzle exists by this name.
        /// </summary>
        /// <param name="_name">Name of the puzzle to retrieve.</param>
        /// <returns>Returns the corresponding puzzle item.</returns>
        public PuzzleListItem GetPuzzleByName(string _name)
        {
            // Returns the first match only; duplicate names hide the later items.
            foreach (PuzzleListItem lli in puzzleItems)
            {
                if (lli.Name == _name)
                {
                    return lli;
                }
            }
            return null;
        }

        public List<SavedPuzzle> PuzzlesToSave()
        {
            List<SavedPuzzle> puzzlesToSave = new List<SavedPuzzle>();

            foreach (PuzzleListItem puzzle in puzzleItems)
            {
                // Only puzzles with some play time or a best time are saved, keeping unplayed
                // puzzles out of the save data.
                if (puzzle.SavedPuzzle.TimePlayed > 0 || puzzle.SavedPuzzle.BestTimePlayed > 0)
                {
                    puzzlesToSave.Add(puzzle.SavedPuzzle);
                }
            }
            return puzzlesToSave;
        }
        #endregion

    }
}
