/*
 * Triangulates a simple polygon by ear clipping. FindEar picks a convex vertex whose triangle with
 * its neighbours contains no other vertex. Triangulate records that triangle, rebuilds the polygon
 * without the vertex and repeats until three points remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Triangulation {
    public class Triangulation2D {
        public static List<Vector2[]> Triangulate(Polygon poly) {
            List<Vector2[]> result = new List<Vector2[]>();
            while (poly.PtListOpen.Count > 3) {
                int idx = FindEar(poly);
                // FindEar returns i + 1 with i from 0 to PtList.Count - 3, so both neighbours idx
                // - 1 and idx + 1 are always valid indices.
                result.Add(new [] {poly.PtList[idx - 1], poly.PtList[idx], poly.PtList[idx + 1]});
                List<Vector2> lr = new List<Vector2>(poly.PtList);
                lr.RemoveAt(idx);
                poly = new Polygon(lr);
            }
            result.Add(poly.PtListOpen.ToArray());
            return result;
        }

        struct EarCandidate {
            public Vector2 a, b, c;
            public int i;
            public float aspect;
        }

        public static int FindEar(Polygon poly) {
            List<EarCandidate> candidates = new List<EarCandidate>();
            for (int i = 0; i < poly.PtList.Count - 2; i++) { // Open and closed have same vertices
                if (poly.VertexType(i + 1) != PolygonVertexType.Convex) {
                    continue;
                }
                Vector2 a = poly.PtList[i];
                Vector2 b = poly.PtList[i + 1];
                Vector2 c = poly.PtList[i + 2];

                float v0 = Vector2.Distance(a, b), v1 = Vector2.Distance(a, c), v2 = Vector2.Distance(b, c);

                // Ratio of longest to shortest side: a 3-4-5 triangle scores 5 / 3 ≈ 1.67 and a
                // sliver with sides 1, 1, 1.9 scores 1.9. Sorting ascending tries well-shaped ears
                // first.
                float aspect = Mathf.Max(v0, v1, v2)/Mathf.Min(v0, v1, v2);
                candidates.Add(new EarCandidate {a = a, b = b, c = c, i = i, aspect = aspect});
            }
            candidates.Sort((a, b) => Math.Sign(a.aspect - b.aspect));

            foreach (var cand in candidates) {
                int i = cand.i;
                Vector2 a = cand.a;
                Vector2 b = cand.b;
                Vector2 c = cand.c;

                bool earFound = false;
                for (int j = 0; j < poly.PtListOpen.Count; j++) {
                    // The flag marks a candidate as rejected because some other vertex lies inside
                    // or on its triangle.
                    if (j != i && j != i+1 && j != (i+2) % poly.PtListOpen.Count && PointInTriangle(poly.PtList[j], a, b, c)) {
                        earFound = true;
                        break;
                    }
                }

                if (earFound) continue;
                return cand.i + 1;
            }

            // Reached when every convex candidate contains another vertex, or when no vertex is
            // convex.
            throw new ApplicationException("Improperly formed polygon");
        }

        public static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c) {
            return PointsOnSameSide(p, a, b, c)
                && PointsOnSameSide(p, b, a, c)
                && PointsOnSameSide(p, c, a, b);
        }

        private static bool PointsOnSameSide(Vector2 p1, Vector2 p2, Vector2 a, Vector2 b) {
            float cp1 = CrossProduct(b - a, p1 - a);
            float cp2 = CrossProduct(b - a, p2 - a);
            // Zero counts as the same side, so points on an edge are treated as inside.
            return cp1*cp2 >= 0;
        }

        internal static float CrossProduct(Vector2 p1, Vector2 p2) {
            return p1.x*p2.y - p1.y*p2.x;
        }
    }
}
