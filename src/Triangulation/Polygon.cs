/*
 * A simple polygon for triangulation. PtListOpen holds each point once; PtList repeats the first
 * point at the end, so an index one past the last vertex is still valid. A closing point equal to
 * the first is dropped on construction. VertexType compares the turn at a vertex with the
 * polygon's own winding, so either winding works.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Triangulation
{
    public class Polygon
    {
        public List<Vector2> PtListOpen { get; private set; }

        public List<Vector2> PtList { get; private set; }

        private readonly float winding;

        public Polygon(IEnumerable<Vector2> points)
        {
            PtListOpen = new List<Vector2>(points);
            if (PtListOpen.Count > 1 && PtListOpen[0] == PtListOpen[PtListOpen.Count - 1])
            {
                PtListOpen.RemoveAt(PtListOpen.Count - 1);
            }
            PtList = new List<Vector2>(PtListOpen);
            PtList.Add(PtListOpen[0]);
            winding = Winding();
        }

        /// <summary>
        /// Twice the signed area: positive for a counter-clockwise polygon, negative for clockwise.
        /// </summary>
        private float Winding()
        {
            float sum = 0;
            for (int i = 0; i < PtListOpen.Count; i++)
            {
                sum += Triangulation2D.CrossProduct(PtList[i], PtList[i + 1]);
            }
            return sum;
        }

        public PolygonVertexType VertexType(int i)
        {
            int n = PtListOpen.Count;
            Vector2 prev = PtListOpen[(i - 1 + n) % n];
            Vector2 cur = PtListOpen[i % n];
            Vector2 next = PtListOpen[(i + 1) % n];
            float turn = Triangulation2D.CrossProduct(cur - prev, next - cur);
            return turn * winding > 0 ? PolygonVertexType.Convex : PolygonVertexType.Concave;
        }
    }
}
