using System.IO;

namespace SharedClasses
{
    /// <summary>
    /// Save-file helpers. A jagged array is written as Int32 rows, Int32 columns (the length of
    /// the first row), then rows x columns values row by row; null or empty is written as 0, 0
    /// and read back as null. This is also the layout of the tiles in the turn data.
    /// </summary>
    public static class BinaryRWExtensions
    {
        /// <summary>
        /// Writes the string as BinaryWriter.Write(string) does, writing null as "".
        /// </summary>
        public static void WriteAlways(this BinaryWriter writer, string value)
        {
            writer.Write(value ?? "");
        }

        public static void Write(this BinaryWriter writer, float[][] value)
        {
            if (value == null || value.Length == 0)
            {
                writer.Write(0);
                writer.Write(0);
                return;
            }

            int rows = value.Length;
            int columns = value[0].Length;
            writer.Write(rows);
            writer.Write(columns);
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    writer.Write(value[i][j]);
        }

        public static void Write(this BinaryWriter writer, int[][] value)
        {
            if (value == null || value.Length == 0)
            {
                writer.Write(0);
                writer.Write(0);
                return;
            }

            int rows = value.Length;
            int columns = value[0].Length;
            writer.Write(rows);
            writer.Write(columns);
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    writer.Write(value[i][j]);
        }

        public static float[][] ReadSingleMultiArray(this BinaryReader reader)
        {
            int rows = reader.ReadInt32();
            int columns = reader.ReadInt32();
            if (rows == 0)
                return null;

            float[][] value = new float[rows][];
            for (int i = 0; i < rows; i++)
            {
                value[i] = new float[columns];
                for (int j = 0; j < columns; j++)
                    value[i][j] = reader.ReadSingle();
            }
            return value;
        }

        public static int[][] ReadIntegerMultiArray(this BinaryReader reader)
        {
            int rows = reader.ReadInt32();
            int columns = reader.ReadInt32();
            if (rows == 0)
                return null;

            int[][] value = new int[rows][];
            for (int i = 0; i < rows; i++)
            {
                value[i] = new int[columns];
                for (int j = 0; j < columns; j++)
                    value[i][j] = reader.ReadInt32();
            }
            return value;
        }
    }
}
