/*
 * Holds the integer vertex indices of one hexagon, a center and six corners, with -1 marking an
 * index not yet assigned. The corner getter and setter accept only 0 to 5 and throw
 * IndexOutOfRangeException for any other index.
 */
using MathBase.Hex;

namespace MathBase
{
    public class HexVertices
    {
        private int centerVertex;
        private int[] vertices;


        /// <summary>
        /// Every slot starts at -1 so callers can tell an unassigned vertex from index 0.
        /// </summary>
        public HexVertices()
        {
            this.centerVertex = -1;
            vertices = new int[6];
            for (int i = 0; i < 6; i++)
                vertices[i] = -1;
        }

        public int GetCenterVertex()
        {
            return this.centerVertex;
        }

        public int GetVertex(int index)
        {
            if (index < 0 || index > 5)
                throw new System.IndexOutOfRangeException();

            return vertices[index];
        }

        public void SetCenterVertex(int value)
        {
            this.centerVertex = value;
        }

        public void SetVertex(int index, int value)
        {
            if (index < 0 || index > 5)
                throw new System.IndexOutOfRangeException();

            vertices[index] = value;
        }
    }
}
