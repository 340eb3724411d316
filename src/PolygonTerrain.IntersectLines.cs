using UnityEngine;

public partial class PolygonTerrain
{
    /// <summary>
    /// Where the line through a1 and a2 meets the line through b1 and b2, both taken as endless;
    /// false when they are parallel.
    /// </summary>
    private static bool IntersectLines(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 at)
    {
        var da = a2 - a1;
        var db = b2 - b1;
        var denominator = da.x * db.y - da.y * db.x;
        if (Mathf.Abs(denominator) < 1e-6f)
        {
            at = Vector2.zero;
            return false;
        }
        var t = ((b1.x - a1.x) * db.y - (b1.y - a1.y) * db.x) / denominator;
        at = a1 + da * t;
        return true;
    }
}
