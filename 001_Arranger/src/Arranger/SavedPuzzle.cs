/*
 * Stores the progress of one puzzle: the tile layout, each tile's rotation, the time played and
 * best times, and display strings derived from them. Reset sizes the grids and then either
 * shuffles every tile index into place or marks every cell empty with -1. PercentComplete scores
 * the grid against the solved layout. UpdateValues uses that score and the best time to fill
 * BestMedal, Completed and ElapsedTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine;
using FloodedRenderEngine.Containers;
using FloodedRenderEngine.Drawing;
using SharedClasses;

namespace Arranger
{
    public class SavedPuzzle
    {
        public string Name; //puzzle name that has been played
        public long TimePlayed; //time played so far
        public long BestTimePlayed; //best time played so far
        /// <summary>
        /// Indexed [X][Y]. The solved value at a cell is X times the Y length plus Y, and -1 marks
        /// an empty cell.
        /// </summary>
        public int[][] Tiles; //current tiles
        public float[][] TileRotations;
        public int ShapeTileSet;
        /// <summary>
        /// One best time per tile shape, sized from TileShapesEnum.length.
        /// </summary>
        public long[] Shape_BestTimePlayed;

        public int BestMedal;
        public string ElapsedTime;
        public string Completed;

        public SavedPuzzle(string _name, Point _nrOfTiles)
        {
            Name = _name;
            ShapeTileSet = 0;
            BestTimePlayed = 0;
            Shape_BestTimePlayed = new long[(int)GameSettings.TileShapesEnum.length];
            for (int i = 0; i < Shape_BestTimePlayed.Length; i++)
            {
                Shape_BestTimePlayed[i] = 0;
            }
            Reset(_nrOfTiles);
        }
        /// <summary>
        /// Leaves Tiles and TileRotations null; they must be assigned, or Reset called, before
        /// PercentComplete or HasSavedTiles is used.
        /// </summary>
        public SavedPuzzle()
        {
            Shape_BestTimePlayed = new long[(int)GameSettings.TileShapesEnum.length];
        }

        //methods
        public void Reset(Point _nrOfTiles)
        {
            TimePlayed = 0;
            Tiles = new int[_nrOfTiles.X][];
            for (int i = 0; i < _nrOfTiles.X; i++)
            {
                Tiles[i] = new int[_nrOfTiles.Y];
            }
            TileRotations = new float[_nrOfTiles.X][];
            for (int i = 0; i < _nrOfTiles.X; i++)
            {
                TileRotations[i] = new float[_nrOfTiles.Y];
            }
            // In the multiplayer edition, every index from 0 to X*Y-1 is drawn once without
            // replacement, giving a random full permutation; a 2x2 grid gets 0 to 3 in random
            // cells.
            if (GameSettings.MultiplayerEdition)
            {
                List<int> lst = new List<int>();
                for (int i = 0; i < _nrOfTiles.X * _nrOfTiles.Y; i++)
                {
                    lst.Add(i);
                }

                for (int i = 0; i < _nrOfTiles.X; i++)
                {
                    for (int j = 0; j < _nrOfTiles.Y; j++)
                    {
                        int rnd = RandomMath.Random.Next(0, lst.Count);
                        Tiles[i][j] = lst[rnd];
                        lst.RemoveAt(rnd);
                    }
                }
            }
            else
            {
                // Otherwise every cell starts as -1, which PercentComplete never counts as
                // correct.
                for (int i = 0; i < _nrOfTiles.X; i++)
                {
                    for (int j = 0; j < _nrOfTiles.Y; j++)
                    {
                        Tiles[i][j] = -1;
                    }
                }
            }
        }
        public float PercentComplete(PuzzleListItem pli)
        {
            // Tiles[0] supplies the Y length, so the grid needs at least one X entry.
            float all = Tiles.Length * Tiles[0].Length;
            float complete = 0f;
            for (int X = 0; X < Tiles.Length; X++)
            {
                for (int Y = 0; Y < Tiles[0].Length; Y++)
                {
                    // The correct rotation is 0, or a quarter turn for rotate90 puzzles. Math.Abs
                    // accepts either sign, within 0.1 radians.
                    float expectedRotation = 0;
                    if (pli.PuzzleOption == (int)PuzzleOptionType.rotate90)
                    {
                        expectedRotation = MathHelper.PiOver2;
                    }
                    int tile = Tiles[X][Y];
                    float tileRotation = TileRotations[X][Y];
                    // A tile counts when it sits where its index says. In a 3x4 grid, tile 6
                    // belongs at [1][2] because 6/4 = 1 and 6%4 = 2. An empty cell gives -1%4 =
                    // -1, so it never matches.
                    if (Math.Abs(tileRotation) <= expectedRotation + 0.1f
                        && Math.Abs(tileRotation) >= expectedRotation - 0.1f
                        && (tile / Tiles[0].Length) == X
                        && tile % Tiles[0].Length == Y)
                    {
                        complete += 1f;
                    }
                }
            }
            // The result runs from 0 to 100; 6 correct tiles out of 12 gives 50.
            return (complete / all) * 100;
        }
        public bool HasSavedTiles(PuzzleListItem pli)
        {
            // Any correctly placed tile counts as saved progress; failing that, any tile index of
            // 0 or more does.
            if (PercentComplete(pli) > 0)
            {
                return true;
            }
            for (int X = 0; X < Tiles.Length; X++)
            {
                for (int Y = 0; Y < Tiles[0].Length; Y++)
                {
                    if (Tiles[X][Y] >= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public void UpdateValues(PuzzleListItem pli)
        {
            // Medal 1 is the fastest tier. A best time of 0 leaves BestMedal unchanged, and so
            // does a time above MedalMaxTime[2].
            if (BestTimePlayed > 0)
            {
                if (BestTimePlayed <= pli.MedalMaxTime[0])
                {
                    BestMedal = 1;
                }
                else if (BestTimePlayed <= pli.MedalMaxTime[1])
                {
                    BestMedal = 2;
                }
                else if (BestTimePlayed <= pli.MedalMaxTime[2])
                {
                    BestMedal = 3;
                }
            }

            int percentComplete = (int)PercentComplete(pli);
            Completed = percentComplete.ToString() + "%";
            // BestTimePlayed is read as ticks, and text such as 00:12:34.3210000 is cut to its
            // first 8 characters, 00:12:34.
            ElapsedTime = TimeSpan.FromTicks(BestTimePlayed).ToString();
            if (ElapsedTime.Length > 8)
            {
                ElapsedTime = ElapsedTime.Substring(0, 8);
            }
        }
    }
}
