/*
 * Labels a polygon vertex as convex or concave, by the turn it makes against the polygon's winding.
 */
namespace Triangulation
{
    public enum PolygonVertexType
    {
        Convex,
        Concave
    }
}
