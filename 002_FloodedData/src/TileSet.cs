using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.Reflection;


namespace FloodedData
{
	#region --------------------------------------------- TileSet ----------

	/// <summary>
	/// Contains the list of tiles that have been defined, also with the reference to the material from which the textures will be taken to use accordingly.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	[Obfuscation(Feature = "properties renaming")]
	public class TileSet : ContentObject, ICloneable
    {
        #region Fields and Properties

        /// <summary>
        /// Starts as an empty list so Clone and the reader can add to it directly.
        /// </summary>
        List<Tile> tiles = new List<Tile>();
		string materialName;

		[Obfuscation(Feature = "renaming", Exclude = true)]
		public string MaterialName { get { return materialName; } set { materialName = value; } }
		[Obfuscation(Feature = "renaming", Exclude = true)]
		public List<Tile> Tiles { get { return tiles; } set { tiles = value; } }

		#endregion

		#region Methods

		/// <summary>
		/// Clones the object.
		/// </summary>
		public object Clone()
		{
			// Shallow copy: the clone gets its own list but shares the same Tile objects.
			TileSet result = new TileSet { AssetName = AssetName, MaterialName = MaterialName };
			result.tiles.AddRange(tiles);
			return result;
		}

		#endregion

		#region Custom Content Reader

		/// <summary>
		/// For custom Reading of this object.
		/// </summary>
		public class TileSetReader : ContentTypeReader<TileSet>
		{
            /// <summary>
            /// Material name is read before the tile list, matching the written order.
            /// </summary>
            protected override TileSet Read(ContentReader input, TileSet existingInstance)
            {
                TileSet result = existingInstance;
                if (result == null)
				{
					result = new TileSet();
				}
				// Taken from the reader, since AssetName is not stored in the content.
				result.AssetName = input.AssetName;
				result.MaterialName = input.ReadObject<string>();
				// Clears first so a reused instance holds only the tiles just read, not leftovers
				// from an earlier load.
				result.Tiles.Clear();
				result.Tiles.AddRange(input.ReadObject<List<Tile>>());

				return result;
			}
		}

		#endregion
	}

	#endregion

}
