/*
 * Tracks a set of puzzle tiles that move as one unit. Each tile points back at its group through
 * PuzzleTile.PuzzleTileGroup, and JoinGroup keeps both sides in step. Joining a tile that already
 * has another group moves that whole group in and empties the old list. In single-player it also
 * starts join animations, staggered by grid distance.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Arranger
{
    public class PuzzleTileGroup
    {
        public List<PuzzleTile> Tiles;

        /// <summary>
        /// The group starts with its first tile listed, but the constructor does not set that
        /// tile's back-reference.
        /// </summary>
        public PuzzleTileGroup(PuzzleTile _tile)
        {
            this.Tiles = new List<PuzzleTile>();
            this.Tiles.Add(_tile);
        }

        public void JoinGroup(PuzzleTile _tile)
        {
            // A tile already in the group is ignored, so a repeated join changes nothing and plays
            // no animation.
            if (this.Tiles.Contains(_tile)) return;

            if (_tile.PuzzleTileGroup != null && _tile.PuzzleTileGroup != this)
            {
                foreach (PuzzleTile pt in _tile.PuzzleTileGroup.Tiles)
                {
                    if (pt != _tile)
                        if (this.Tiles.Contains(pt) == false)
                        {
                            this.Tiles.Add(pt);
                            pt.PuzzleTileGroup = this;
                        }
                }

                // Empties the absorbed group so no tile stays listed in two groups.
                _tile.PuzzleTileGroup.Tiles.Clear();
                _tile.PuzzleTileGroup = this;
            }

            if (this.Tiles.Contains(_tile) == false)
            {
                this.Tiles.Add(_tile);
                _tile.PuzzleTileGroup = this;
            }

            // Animations run only when multiplayer_ID is negative. The joined tile animates at
            // once, and tiles within 2 grid cells follow after 0.3 per cell; for example, a
            // diagonal neighbour at about 1.41 waits about 0.42.
            if (GameplayScreen.multiplayer_ID < 0)
            {
                _tile.JoinGroupAnim(0);

                foreach (PuzzleTile pt in _tile.PuzzleTileGroup.Tiles)
                {
                    float dist = Vector2.Distance(new Vector2(pt.TilePosition.X, pt.TilePosition.Y), new Vector2(_tile.TilePosition.X, _tile.TilePosition.Y));
                    if (pt.Index != _tile.Index && dist <= 2)
                        pt.JoinGroupAnim(dist * 0.3f);
                }
            }
        }

        public void ExitGroup(PuzzleTile _tile)
        {
            if (this.Tiles.Contains(_tile))
            {
                this.Tiles.Remove(_tile);
            }
            // The back-reference is cleared even when the tile was not in this group.
            _tile.PuzzleTileGroup = null;
        }


        /// <summary>
        /// Offsets the base position by the grid difference (base minus this) times the tile size.
        /// For example, base at (100,100), base grid (3,2), this grid (2,2) and tile width 50 give
        /// X 150.
        /// </summary>
        public Vector2 GetPositionBasedOnOtherTile(Vector2 _basepos, PuzzleTile _basetile, PuzzleTile _thistile)
        {
            return new Vector2(_basepos.X + (_basetile.TilePosition.X - _thistile.TilePosition.X) * GameSettings.TileSize.X
                , _basepos.Y + (_basetile.TilePosition.Y - _thistile.TilePosition.Y) * GameSettings.TileSize.Y);
        }
    }
}
