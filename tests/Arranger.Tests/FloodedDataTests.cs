/*
 * Tests the FloodedData TileSet and Tile content types by writing .xnb files by hand and reading
 * them back through MonoGame's ContentManager, including a reload into an existing TileSet and the
 * types' Clone methods. WriteTileSet lays out the reader table, then the object's fields each
 * preceded by its reader index, and wraps the result in the XNB header. Each instance writes under
 * its own temporary root, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FloodedData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace Arranger.Tests
{
    public class FloodedDataTests : IDisposable
    {
        // Readers in the order the .xnb lists them; an object names its reader by index + 1.
        static readonly string[] Readers =
        {
            "FloodedData.TileSet+TileSetReader, FloodedData",
            "Microsoft.Xna.Framework.Content.StringReader",
            "Microsoft.Xna.Framework.Content.ListReader`1[[FloodedData.Tile, FloodedData]]",
            "FloodedData.Tile+TileReader, FloodedData",
            "Microsoft.Xna.Framework.Content.Int32Reader",
        };
        /// <summary>
        /// Indexes start at 1 because an index of 0 in an object slot stands for null, as
        /// WriteString writes it.
        /// </summary>
        const int TileSetReader = 1, StringReader = 2, ListReader = 3, TileReader = 4, Int32Reader = 5;

        /// <summary>
        /// A fresh random folder for each test instance, so one test never reads another's files.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "flooded-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Exposes the protected ReloadAsset so a test can reload into an object it already holds.
        /// </summary>
        class ReloadingContentManager : ContentManager
        {
            public ReloadingContentManager(string rootDirectory)
                : base(new GameServiceContainer(), rootDirectory)
            {
            }

            public void Reload(string assetName, TileSet current)
            {
                ReloadAsset(assetName, current);
            }
        }

        /// <summary>
        /// Writes an uncompressed DesktopGL .xnb holding a TileSet, field by field in the readers' order.
        /// </summary>
        void WriteTileSet(string assetName, string materialName, params Tile[] tiles)
        {
            var body = new MemoryStream();
            using (var w = new BinaryWriter(body))
            {
                // Reader count, then each reader's name with version 0, then zero shared
                // resources.
                w.Write7BitEncodedInt(Readers.Length);
                foreach (string reader in Readers)
                {
                    w.Write(reader);
                    w.Write(0);
                }
                w.Write7BitEncodedInt(0);

                // The TileSet object: its material name, then its tile list as a count followed by
                // each element; every tile holds two strings and four Int32s, each value preceded
                // by its reader's index.
                w.Write7BitEncodedInt(TileSetReader);
                WriteString(w, materialName);
                w.Write7BitEncodedInt(ListReader);
                w.Write(tiles.Length);
                foreach (Tile tile in tiles)
                {
                    w.Write7BitEncodedInt(TileReader);
                    WriteString(w, tile.TileName);
                    WriteString(w, tile.AnimationProperties);
                    foreach (int value in new[] { tile.X, tile.Y, tile.W, tile.H })
                    {
                        w.Write7BitEncodedInt(Int32Reader);
                        w.Write(value);
                    }
                }
            }
            // The body is built first because the header needs its length.
            byte[] content = body.ToArray();

            string path = Path.Combine(root, assetName + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write("XNBd".ToCharArray());
                w.Write((byte)5);
                w.Write((byte)0);
                // The total size counts the 10 header bytes (4 for "XNBd", 1 for the version, 1
                // for the flags, 4 for this size) plus the body.
                w.Write(10 + content.Length);
                w.Write(content);
            }
        }

        static void WriteString(BinaryWriter w, string value)
        {
            if (value == null)
            {
                w.Write7BitEncodedInt(0);
                return;
            }
            w.Write7BitEncodedInt(StringReader);
            w.Write(value);
        }

        /// <summary>
        /// Flattens a tile into one string for comparison; a null AnimationProperties becomes
        /// empty, as in "Blue||-5,70000,0,8".
        /// </summary>
        static string Describe(Tile t)
        {
            return $"{t.TileName}|{t.AnimationProperties}|{t.X},{t.Y},{t.W},{t.H}";
        }

        [Fact]
        public void LoadReadsTileSetThroughItsReaders()
        {
            // -5 and 70000 check that X and Y round-trip as full signed 32-bit values.
            WriteTileSet("Materials/Stones", "StonesAtlas",
                new Tile { TileName = "Red", AnimationProperties = "frames=4;fps=12", X = 1, Y = 2, W = 30, H = 40 },
                new Tile { TileName = "Blue", X = -5, Y = 70000, W = 0, H = 8 });

            using (var content = new ContentManager(new GameServiceContainer(), root))
            {
                TileSet set = content.Load<TileSet>("Materials/Stones");

                Assert.Equal("Materials/Stones", set.AssetName);
                Assert.Equal("StonesAtlas", set.MaterialName);
                Assert.Equal(new[] { "Red|frames=4;fps=12|1,2,30,40", "Blue||-5,70000,0,8" },
                    set.Tiles.Select(Describe));
                // Only the TileSet receives the asset name; its tiles keep none.
                Assert.All(set.Tiles, t => Assert.Null(t.AssetName));
            }
        }

        [Fact]
        public void ReloadIntoExistingInstanceKeepsOnlyTheTilesJustRead()
        {
            WriteTileSet("Set", "First", new Tile { TileName = "A", W = 1, H = 1 }, new Tile { TileName = "B", W = 2, H = 2 });

            using (var content = new ReloadingContentManager(root))
            {
                TileSet set = content.Load<TileSet>("Set");
                List<Tile> list = set.Tiles;
                // Overwritten so the test can see the reload set the name again.
                set.AssetName = "stale";

                // The same asset is rewritten with one tile, so the two earlier tiles must not
                // survive the reload.
                WriteTileSet("Set", "Second", new Tile { TileName = "C", X = 3, Y = 4, W = 5, H = 6 });
                content.Reload("Set", set);

                // The reader fills the existing instance, keeping its list object and replacing
                // that list's contents.
                Assert.Same(list, set.Tiles);
                Assert.Equal("Set", set.AssetName);
                Assert.Equal("Second", set.MaterialName);
                Assert.Equal(new[] { "C||3,4,5,6" }, set.Tiles.Select(Describe));
            }
        }

        [Fact]
        public void CloneCopiesAsDocumented()
        {
            var red = new Tile { AssetName = "Tiles/Red", TileName = "Red", AnimationProperties = "loop", X = 1, Y = 2, W = 3, H = 4 };
            var redCopy = (Tile)red.Clone();

            Assert.NotSame(red, redCopy);
            Assert.Equal(Describe(red), Describe(redCopy));
            // A cloned Tile copies every field except AssetName.
            Assert.Null(redCopy.AssetName);

            var set = new TileSet { AssetName = "Materials/Stones", MaterialName = "StonesAtlas" };
            set.Tiles.Add(red);
            var setCopy = (TileSet)set.Clone();

            Assert.Equal("Materials/Stones", setCopy.AssetName);
            Assert.Equal("StonesAtlas", setCopy.MaterialName);
            // A TileSet clone gets its own list holding the same Tile objects, so clearing the
            // copy's list leaves the original's intact.
            Assert.NotSame(set.Tiles, setCopy.Tiles);
            Assert.Same(red, Assert.Single(setCopy.Tiles));
            setCopy.Tiles.Clear();
            Assert.Single(set.Tiles);
        }
    }
}
