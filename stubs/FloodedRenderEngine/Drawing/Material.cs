// Stands in for the maker's render engine (namespaces FloodedRenderEngine.Drawing and
// FloodedRenderEngine.SceneItems.TileGridClasses): a material, a texture atlas with named tiles,
// read from a FloodedData.TileSet written as XML.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedData;
using FloodedRenderEngine.SceneItems.TileGridClasses;

namespace FloodedRenderEngine.SceneItems.TileGridClasses
{
    /// <summary>
    /// A named sub-rectangle of a material's texture.
    /// </summary>
    public class MaterialTile
    {
        public string Name { get; set; }

        public Rectangle SourceRectangle { get; set; }
    }
}

namespace FloodedRenderEngine.Drawing
{
    public class Material
    {
        private static readonly XmlSerializer tileSetSerializer = new XmlSerializer(typeof(TileSet));

        public Texture2D Texture { get; private set; }

        public List<MaterialTile> Tiles { get; } = new List<MaterialTile>();

        /// <summary>
        /// Reads the tile set &lt;RootDirectory&gt;/&lt;assetName&gt;.xml and loads the atlas texture its
        /// MaterialName names, an asset in the same folder as the tile set.
        /// </summary>
        public static Material LoadMaterial(ContentManager content, string assetName)
        {
            string asset = assetName.Replace('\\', '/');
            string xmlPath = content.RootDirectory.Replace('\\', '/') + "/" + asset + ".xml";

            TileSet tileSet;
            using (Stream stream = TitleContainer.OpenStream(xmlPath))
            {
                tileSet = (TileSet)tileSetSerializer.Deserialize(stream);
            }
            tileSet.AssetName = asset;

            int slash = asset.LastIndexOf('/');
            string folder = slash >= 0 ? asset.Substring(0, slash + 1) : "";

            Material material = new Material();
            material.Texture = content.Load<Texture2D>(folder + tileSet.MaterialName.Replace('\\', '/'));
            foreach (Tile tile in tileSet.Tiles)
            {
                material.Tiles.Add(new MaterialTile { Name = tile.TileName, SourceRectangle = new Rectangle(tile.X, tile.Y, tile.W, tile.H) });
            }
            return material;
        }

        /// <summary>
        /// The tile with that name, or null when the material has none.
        /// </summary>
        public MaterialTile GetTileByName(string tileName)
        {
            foreach (MaterialTile tile in Tiles)
            {
                if (tile.Name == tileName)
                {
                    return tile;
                }
            }
            return null;
        }
    }
}
