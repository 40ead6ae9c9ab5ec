/*
 * Describes one tile as a name, an animation property string and a rectangle given by X, Y, W and
 * H. Clone copies these six values into a new Tile. The nested reader rebuilds a Tile from
 * compiled content by reading the same six values in a fixed order.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using System.Reflection;

namespace FloodedData
{
	#region --------------------------------------------- Tile ----------

	/// <summary>
	/// Tile data.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	[Obfuscation(Feature = "properties renaming")]
	public class Tile : ContentObject, ICloneable
    {
        #region Fields and Properties

        private string tileName;
		private string animationProperties;
		private int x, y, w, h;

		[Obfuscation(Feature = "renaming", Exclude = true)]
		public string TileName { get { return tileName; } set { tileName = value; } }
		[Obfuscation(Feature = "renaming", Exclude = true)]
		public string AnimationProperties { get { return animationProperties; } set { animationProperties = value; } }
		[Obfuscation(Feature = "renaming", Exclude = true)]
		public int X { get { return x; } set { x = value; } }
		[Obfuscation(Feature = "renaming", Exclude = true)]
		public int Y { get { return y; } set { y = value; } }
		[Obfuscation(Feature = "renaming", Exclude = true)]
		public int W { get { return w; } set { w = value; } }
		[Obfuscation(Feature = "renaming", Exclude = true)]
		public int H { get { return h; } set { h = value; } }

		#endregion

		#region Methods

		/// <summary>
		/// Clones the object.
		/// </summary>
		public object Clone()
		{
			// AssetName is not copied, so the clone's asset name stays null.
			return new Tile { TileName = TileName, AnimationProperties = AnimationProperties, X = X, Y = Y, W = W, H = H };
		}

		#endregion

		#region Custom Content Reader

		/// <summary>
		/// For custom Reading of this object.
		/// </summary>
		public class TileReader : ContentTypeReader<Tile>
		{
            protected override Tile Read(ContentReader input, Tile existingInstance)
            {
                // Reuses the instance passed in when there is one, so its fields are overwritten
                // in place.
                Tile result = existingInstance;
                if (result == null)
				{
					result = new Tile();
				}

				// Values come off the stream in sequence, so these six reads must stay in step
				// with the data: two strings, then X, Y, W and H.
				result.tileName = input.ReadObject<string>();
				result.animationProperties = input.ReadObject<string>();
				result.X = input.ReadObject<int>();
				result.Y = input.ReadObject<int>();
				result.W = input.ReadObject<int>();
				result.H = input.ReadObject<int>();

				return result;
			}
		}

		#endregion
	}


	#endregion

}
