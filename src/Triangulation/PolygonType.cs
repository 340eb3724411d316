/*
 * Labels a polygon as convex or concave for triangulation.
 */
using UnityEngine;

namespace Triangulation
{
    public enum PolygonType
    {
        Convex,
        Concave
    }
}
