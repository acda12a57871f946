/*
 * Writes the int1, int2 and int3 value types and jagged int1 grids to a binary stream, and reads
 * them back. Grids go out as an optional header of dimension counts followed by the elements in
 * row-major order, with the innermost index changing fastest; the readers fill an array the caller
 * has already allocated. A reader must be given the layout the writer used: a dimension passed as
 * 0 is read from the stream, so it matches a dimension written with its flag set, and a non-zero
 * dimension must be one that was left out of the header.
 */
using System.IO;

namespace MathBase
{
    public class CustomSerialization
    {
        public static void WriteBytes(BinaryWriter writer, int1 val)
        {
            writer.Write(val.x);
        }

        public static void WriteBytes(BinaryWriter writer, int2 val)
        {
            writer.Write(val.x);
            writer.Write(val.y);
        }

        public static void WriteBytes(BinaryWriter writer, int3 val)
        {
            writer.Write(val.x);
            writer.Write(val.y);
            writer.Write(val.z);
        }

        public static void WriteBytes(BinaryWriter writer, int1[][][] val, bool writeFirstDim, bool writeSecondDim, bool writeThirdDim)
        {
            // Sizes come from the first row and first column only, so the grid is treated as
            // rectangular; an empty outer or middle array makes these lookups throw.
            int firstDim = val.Length;
            int secondDim = val[0].Length;
            int thirdDim = val[0][0].Length;

            // The header order is first, second, third dimension, each written as a count only
            // when its flag is set.
            if (writeFirstDim) writer.Write(firstDim);
            if (writeSecondDim) writer.Write(secondDim);
            if (writeThirdDim) writer.Write(thirdDim);

            for (int i = 0; i < firstDim; i++)
                for (int j = 0; j < secondDim; j++)
                    for (int k = 0; k < thirdDim; k++)
                        WriteBytes(writer, val[i][j][k]);
        }

        public static void WriteBytes(BinaryWriter writer, int1[][] val, bool writeFirstDim, bool writeSecondDim)
        {
            int firstDim = val.Length;
            int secondDim = val[0].Length;

            if (writeFirstDim) writer.Write(firstDim);
            if (writeSecondDim) writer.Write(secondDim);

            for (int i = 0; i < firstDim; i++)
                for (int j = 0; j < secondDim; j++)
                    WriteBytes(writer, val[i][j]);
        }

        public static void ReadInt1(BinaryReader reader, ref int1 val)
        {
            // Reads one 32-bit integer per component, in the x, y, z order the writers emit.
            val.Set(reader.ReadInt32());
        }

        public static void ReadInt2(BinaryReader reader, ref int2 val)
        {
            val.Set(reader.ReadInt32(), reader.ReadInt32());
        }

        public static void ReadInt3(BinaryReader reader, ref int3 val)
        {
            val.Set(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        public static void ReadArrayOfInt1(BinaryReader reader, ref int1[][][] val,
                                          int firstDim, int secondDim, int thirdDim)
        {
            // A zero dimension means its count is stored in the stream, and the checks run in the
            // same first, second, third order the writer uses; passing 0 for a dimension the
            // writer left out would read element data as a count.
            if (firstDim == 0) firstDim = reader.ReadInt32();
            if (secondDim == 0) secondDim = reader.ReadInt32();
            if (thirdDim == 0) thirdDim = reader.ReadInt32();

            // Each element is updated in place through a reference to its array slot, so val must
            // already hold rows and columns of at least these sizes.
            for (int i = 0; i < firstDim; i++)
                for (int j = 0; j < secondDim; j++)
                    for (int k = 0; k < thirdDim; k++)
                        ReadInt1(reader, ref val[i][j][k]);
        }

        public static void ReadArrayOfInt1(BinaryReader reader, ref int1[][] val,
                                          int firstDim, int secondDim)
        {
            if (firstDim == 0) firstDim = reader.ReadInt32();
            if (secondDim == 0) secondDim = reader.ReadInt32();

            for (int i = 0; i < firstDim; i++)
                for (int j = 0; j < secondDim; j++)
                    ReadInt1(reader, ref val[i][j]);
        }
    }
}
