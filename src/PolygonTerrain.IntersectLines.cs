using Triangulation;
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
        var denominator = Triangulation2D.CrossProduct(da, db);
        if (Mathf.Abs(denominator) < 1e-6f)
        {
            at = Vector2.zero;
            return false;
        }
        var t = Triangulation2D.CrossProduct(b1 - a1, db) / denominator;
        at = a1 + da * t;
        return true;
    }
}
