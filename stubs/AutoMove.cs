// Stand-in for the path-finding library: exp_GetPixel answers from a walkable grid the host sets.
namespace LogicProcess
{
    public static class AutoMove
    {
        static bool[,] grid;
        static float size = 1f;
        static float x0;
        static float z0;

        // cells[i, j] covers x in [originX + i * cellSize, +cellSize) and z likewise with j; outside is blocked.
        // A null grid makes everything walkable again.
        public static void SetGrid(bool[,] cells, float cellSize, float originX, float originZ)
        {
            grid = cells;
            size = cellSize;
            x0 = originX;
            z0 = originZ;
        }

        public static bool exp_GetPixel(float x, float z)
        {
            if (grid == null)
            {
                return true;
            }
            int i = (int)System.Math.Floor((x - x0) / size);
            int j = (int)System.Math.Floor((z - z0) / size);
            if (i < 0 || j < 0 || i >= grid.GetLength(0) || j >= grid.GetLength(1))
            {
                return false;
            }
            return grid[i, j];
        }
    }
}
