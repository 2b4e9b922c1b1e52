/*
 * Holds the static board that every script shares: an 8 by 11 array of placed tiles, indexed by
 * rounded world position. Its helpers snap positions, check bounds, score adjacency and test
 * whether the next piece can still fit anywhere. Group.Start calls GameOver once per rotation, and
 * Score polls the gameOver flag.
 */
using UnityEngine;

public class Grid : MonoBehaviour
{
    public static int w = 8;
    public static int h = 11;
    public static bool gameOver = false;
    /// <summary>
    /// Cell [x, y] holds the tile Transform whose rounded world position is (x, y); null means the
    /// cell is empty.
    /// </summary>
    public static Transform[,] grid = new Transform[w, h];
    
    public static Vector2 RoundVec2(Vector2 v)
    {
        return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
    }
    
    public static bool InsideBorder(Vector2 pos)
    {
        // Callers pass vectors that are already rounded, so the int casts do not change the
        // values.
        return ((int)pos.x >= 0 && (int)pos.x < w && (int)pos.y >= 0 && (int)pos.y < h);
    }
    
    public static void EndRound(int x, int y, Transform t)
    {
        // Adds one point for each stored tile sitting exactly at (x, y) whose name differs from
        // t's. For example, a house beside a job scores 1, and a house beside another house scores
        // 0.
        foreach (Transform i in grid)
        {
            if (i != null && i.position == new Vector3(x, y, 0) && i.name != t.name)
            {
                Score.score +=1;
            }
        }
    }
    
    public static void GameOver(Vector2 pos1, Vector2 pos2, Vector2 pos3, Vector2 pos4)
    {
        pos1 = RoundVec2(pos1);
        pos2 = RoundVec2(pos2);
        pos3 = RoundVec2(pos3);
        pos4 = RoundVec2(pos4);
        bool fits = false;
        bool cellTried = false;
        
        // Slides the four rounded offsets over every empty anchor cell. The first placement where
        // all four cells are in bounds and empty returns at once and leaves the counter untouched.
        for (int i = 0; i < grid.GetLength(0); i += 1)
        {
            for (int j = 0; j < grid.GetLength(1); j += 1)
            {
                if (grid[i, j] == null)
                {
                    if (InsideBorder(new Vector2(i + (int)pos1.x, j + (int)pos1.y)) && InsideBorder(new Vector2(i + (int)pos2.x, j + (int)pos2.y)) && InsideBorder(new Vector2(i + (int)pos3.x, j + (int)pos3.y)) && InsideBorder(new Vector2(i + (int)pos4.x, j + (int)pos4.y)))
                    {
                        if (grid[i + (int)pos1.x, j + (int)pos1.y] == null && grid[i + (int)pos2.x, j + (int)pos2.y] == null && grid[i + (int)pos3.x, j + (int)pos3.y] == null && grid[i + (int)pos4.x, j + (int)pos4.y] == null)
                        {
                            fits = true;
                            return;
                        }

                    }
                }
                cellTried = true;

            }
        }
        
        if (!fits)
        {
            if (cellTried)
            {
                // Each failing call adds one. Group.Start resets the counter and then calls this
                // four times, so reaching 4 means no orientation fits.
                Group.gameOverCount += 1;
            }
        }
        
        if (Group.gameOverCount >= 4)
        {
            gameOver = true;
        }
        
    }
}
