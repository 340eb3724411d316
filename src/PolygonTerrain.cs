/*
 * Builds a 2D terrain mesh from an editable closed polygon. The interior is triangulated as a
 * fill, and for each Displacement a band is extruded along every run of edges that face that
 * displacement's direction. EditablePolygon holds the vertices plus one offset per displacement
 * per vertex, and it raises its Modified flag on every edit. Update also runs in edit mode and
 * rebuilds the mesh through ProcessPolygon only when that flag is set or no mesh exists, then
 * clears the flag. ProcessPolygon asks CalculateSigns which edges face the direction and
 * CalculateSurfaces how to group them into runs, reusing both while consecutive displacements
 * share an Angle. The polygon can be read from the first path of a PolygonCollider2D and
 * optionally written back to it after each rebuild.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Triangulation;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public partial class PolygonTerrain : MonoBehaviour
{
    /// <summary>
    /// One band drawn along edges that face Angle, where 0 points along +y and 90 along +x. The
    /// band spans from S to E units along that direction from the edge, with each end scaled by the
    /// vertex's offset, and it is shifted by O in 3D. FlowTexture makes UVs follow the edge length,
    /// and ScaleWidth normalises the band's V range so the E line sits at 1.
    /// </summary>
    [Serializable]
    public struct Displacement
    {
        [SerializeField]
        public bool FlowTexture;

        [SerializeField]
        public bool ScaleWidth;

        [SerializeField]
        [Range(-180, 180)]
        public float Angle;

        [SerializeField]
        public float S;

        [SerializeField]
        public float E;

        [SerializeField]
        public Vector3 O;

        /// <summary>
        /// z becomes O's only non-zero component. The default entry in Displacements (S 0, E -0.25,
        /// z -0.01) therefore draws a quarter-unit band running from upward-facing edges into the
        /// polygon, shifted -0.01 in z.
        /// </summary>
        public Displacement(float s, float e, float z, bool flow = true, bool scale = false, float angle = 0)
        {
            FlowTexture = flow;
            ScaleWidth = scale;
            Angle = angle;
            S = s;
            E = e;
            O = new Vector3(0, 0, z);
        }

        /// <summary>
        /// Compares the fields exactly with Equals, with no tolerance.
        /// </summary>
        public bool Compare(Displacement other)
        {
            return FlowTexture == other.FlowTexture &&
                   ScaleWidth == other.ScaleWidth &&
                   S.Equals(other.S) &&
                   E.Equals(other.E) &&
                   O.Equals(other.O);
        }

        internal Displacement Clone()
        {
            return new Displacement(S, E, O.z, FlowTexture, ScaleWidth, Angle);
        }
    }

    /// <summary>
    /// When set, each rebuild in Update writes the vertices into this object's PolygonCollider2D,
    /// if it has one.
    /// </summary>
    public bool AutoExportToCollider;

    /// <summary>
    /// Order matters here. Entry i's triangles go to mesh slot i + 1 (slot 0 is the fill), and they
    /// use each vertex's DisplacementOffsets[i]. Update resizes those offset arrays whenever this
    /// length changes.
    /// </summary>
    [SerializeField]
    public Displacement[] Displacements = new[] { new Displacement(0, -0.25f, -0.01f) };

    [ReadOnlyInInspector]
    [SerializeField]
    public EditablePolygon Polygon = new EditablePolygon();

    /// <summary>
    /// Fetched in Start and, while editing outside play mode, fetched again in Update whenever it
    /// is null.
    /// </summary>
    private MeshFilter _filter;

    private PolygonCollider2D _collider2D;

    /// <summary>
    /// Displacements are cloned one by one into a new array. Vertices are deep-copied only when
    /// copyPolygon is true.
    /// </summary>
    public void CopyFrom(PolygonTerrain copyFrom, bool copyPolygon)
    {
        Displacements = new Displacement[copyFrom.Displacements.Length];

        for (int i = 0; i < Displacements.Length; i++)
        {
            Displacements[i] = copyFrom.Displacements[i].Clone();
        }

        if (copyPolygon)
        {
            Polygon.CopyFrom(copyFrom.Polygon, copyPolygon);
        }
    }

    /// <summary>
    /// A polygon corner with one multiplier per Displacement. ProcessPolygon scales S and E by this
    /// multiplier at the corner, so 1 keeps the band at full width and 0 collapses its corners onto
    /// the vertex before clipping.
    /// </summary>
    [Serializable]
    public class PolygonVertex
    {
        [SerializeField]
        public Vector2 Position;
        [SerializeField]
        public float[] DisplacementOffsets;

        public PolygonVertex(Vector2 position, int displacementCount)
        {
            Position = position;
            DisplacementOffsets = new float[displacementCount];
            for (int i = 0; i < displacementCount; i++)
            {
                DisplacementOffsets[i] = 1;
            }
        }

        /// <summary>
        /// Deep copy, so edits to the clone's offsets don't touch this vertex.
        /// </summary>
        public PolygonVertex Clone()
        {
            var vertex = new PolygonVertex(Position, DisplacementOffsets.Length);
            for (int i = 0; i < DisplacementOffsets.Length; i++)
            {
                vertex.DisplacementOffsets[i] = DisplacementOffsets[i];
            }
            return vertex;
        }
    }

    /// <summary>
    /// Ordered ring of vertices. ImportFromCollider stores it clockwise, as is Start's default
    /// triangle, and CalculateSigns's facing test is written for that winding. Every edit sets
    /// Modified, which Update reads to decide whether to rebuild.
    /// </summary>
    [Serializable]
    public class EditablePolygon
    {
        [SerializeField]
        public List<PolygonVertex> Vertices = new List<PolygonVertex>();

        /// <summary>
        /// Length given to the offset arrays of newly added vertices; Update keeps it equal to
        /// Displacements.Length.
        /// </summary>
        [SerializeField]
        public int DisplacementCount;

        /// <summary>
        /// Not serialized; Update clears it after each rebuild.
        /// </summary>
        [NonSerialized]
        public bool Modified;

        public int VertexCount { get { return Vertices.Count; } }

        /// <summary>
        /// A new vertex gets DisplacementCount offsets, all set to 1.
        /// </summary>
        public void AppendVertex(Vector2 position)
        {
            var point = new PolygonVertex(position, DisplacementCount);
            Vertices.Add(point);
            Modified = true;
        }

        /// <summary>
        /// insertAt may equal VertexCount to append; List.Insert throws for any index outside
        /// 0..Count.
        /// </summary>
        public void InsertVertex(int insertAt, Vector2 position)
        {
            var point = new PolygonVertex(position, DisplacementCount);
            Vertices.Insert(insertAt, point);
            Modified = true;
        }

        public void RemoveVertex(int index)
        {
            Vertices.RemoveAt(index);
            Modified = true;
        }

        public void SetVertexPosition(int index, Vector2 position)
        {
            Vertices[index].Position = position;
            Modified = true;
        }

        /// <summary>
        /// Resizes each vertex's offsets, keeping the leading values and filling new slots with 1.
        /// For example, [0.5, 0.8] resized to 3 becomes [0.5, 0.8, 1], and resized to 1 becomes
        /// [0.5]. Vertices whose arrays are already the right length are left alone.
        /// </summary>
        public void ChangeDisplacementCount(int length)
        {
            bool hasChanged = false;
            foreach (var vertex in Vertices)
            {
                if (vertex.DisplacementOffsets.Length == length)
                {
                    continue;
                }

                hasChanged = true;
                var newArray = new float[length];
                Array.Copy(vertex.DisplacementOffsets, newArray, Math.Min(vertex.DisplacementOffsets.Length, length));

                if (vertex.DisplacementOffsets.Length < length)
                {
                    //
                    // Expanding the array
                    for (int li = vertex.DisplacementOffsets.Length; li < length; li++)
                    {
                        newArray[li] = 1;
                    }
                }

                vertex.DisplacementOffsets = newArray;
            }

            DisplacementCount = length;
            Modified = hasChanged;
        }

        /// <summary>
        /// Shifts every vertex by the mean of the vertex positions, so that mean becomes the local
        /// origin while the shape stays unchanged. For (0,1), (1,-1), (-1,-1) the mean is (0,
        /// -1/3).
        /// </summary>
        public void MoveToCentroid()
        {
            var centroid = Vertices.Aggregate(Vector2.zero, (current, v) => current + v.Position);
            centroid /= VertexCount;
            foreach (var vertex in Vertices)
            {
                vertex.Position -= centroid;
            }
            Modified = true;
        }

        /// <summary>
        /// Resizes the arrays to numDisplacements and then sets every offset to 1, discarding
        /// earlier values.
        /// </summary>
        public void ResetOffsets(int numDisplacements)
        {
            ChangeDisplacementCount(numDisplacements);
            foreach (var vertex in Vertices)
            {
                for (int i = 0; i < numDisplacements; i++)
                {
                    vertex.DisplacementOffsets[i] = 1;
                }
            }
            Modified = true;
        }

        /// <summary>
        /// Replaces the vertices with path 0 of the collider, which must hold at least one point. A
        /// closing point equal to the first is dropped. A path whose signed turning sum is negative
        /// is stored in reverse, so the stored ring always has the terrain's winding.
        /// </summary>
        public void ImportFromCollider(PolygonCollider2D collider)
        {
            var points = collider.GetPath(0);
            var count = points.Length;

            Vertices.Clear();

            // Uses Mathf.Approximately's tolerance for the comparison. For example, four points
            // whose last repeats the first yield three vertices.
            if (Mathf.Approximately(points[points.Length - 1].x, points[0].x) && Mathf.Approximately(points[points.Length - 1].y, points[0].y))
            {
                count--;
            }

            var angle = 0f;

            // Runs over every point, including a repeated closing point. At each point i it
            // measures the angle between the directions to the next two points, and WrapGet closes
            // the loop.
            for (int i = 0; i < points.Length; i++)
            {
                var v1 = WrapGet(points, i + 1) - WrapGet(points, i);
                var v2 = WrapGet(points, i + 2) - WrapGet(points, i);
                // Signed, so that a clockwise path, the terrain's own winding, sums positive.
                angle += Vector2.Angle(v1, v2) * Mathf.Sign(Triangulation2D.CrossProduct(v2, v1));
            }

            if (angle < 0)
            {
                // Inserting each point at index 0 reverses the order, so points a, b, c end up as
                // c, b, a.
                for (int i = 0; i < count; i++)
                {
                    InsertVertex(0, points[i]);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    AppendVertex(points[i]);
                }
            }

            Modified = true;
        }

        /// <summary>
        /// Modified is set even when copyPolygon is false, so the owning terrain rebuilds either
        /// way.
        /// </summary>
        public void CopyFrom(EditablePolygon copyFrom, bool copyPolygon)
        {
            if (copyPolygon)
            {
                DisplacementCount = copyFrom.DisplacementCount;
                Vertices.Clear();
                foreach (var vertex in copyFrom.Vertices)
                {
                    Vertices.Add(vertex.Clone());
                }
            }

            Modified = true;
        }

        /// <summary>
        /// Overwrites the collider with a single path of the vertex positions, taken as stored
        /// without any transform.
        /// </summary>
        public void ExportToCollider(PolygonCollider2D collider)
        {
            var points = new Vector2[Vertices.Count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = Vertices[i].Position;
            }
            collider.pathCount = 1;
            collider.SetPath(0, points);
        }
    }

    /// <summary>
    /// Enforces the three-vertex minimum that Update also keeps while editing. Fewer vertices are
    /// replaced by a clockwise default triangle.
    /// </summary>
    void Start()
    {
        _filter = GetComponent<MeshFilter>();
        _collider2D = GetComponent<PolygonCollider2D>();
        if (Polygon.VertexCount < 3)
        {
            Polygon.Vertices.Clear();
            Polygon.AppendVertex(new Vector2(0, 1));
            Polygon.AppendVertex(new Vector2(1, -1));
            Polygon.AppendVertex(new Vector2(-1, -1));
        }
    }

    public void Update()
    {
        // Outside play mode in the editor, the cached components and the polygon are repaired
        // every frame before anything reads them.
        if (Application.isEditor && !Application.isPlaying)
        {
            if (_filter == null)
            {
                _filter = GetComponent<MeshFilter>();
            }
            if (_collider2D == null)
            {
                _collider2D = GetComponent<PolygonCollider2D>();
            }
            if (Polygon == null)
            {
                Polygon = new EditablePolygon();
                Polygon.AppendVertex(new Vector2(0, 1));
                Polygon.AppendVertex(new Vector2(1, -1));
                Polygon.AppendVertex(new Vector2(-1, -1));
            }
            if (Polygon.VertexCount < 3)
            {
                Polygon.Vertices.Clear();
                Polygon.AppendVertex(new Vector2(0, 1));
                Polygon.AppendVertex(new Vector2(1, -1));
                Polygon.AppendVertex(new Vector2(-1, -1));
            }
        }
        // Must run before ProcessPolygon, which indexes DisplacementOffsets[di] for every
        // displacement.
        if (Displacements.Length != Polygon.DisplacementCount)
        {
            Polygon.ChangeDisplacementCount(Displacements.Length);
        }

        // The mesh is rebuilt only when none is assigned or the polygon is flagged Modified.
        if (_filter.sharedMesh != null && !Polygon.Modified)
        {
            return;
        }

        ProcessPolygon();
        // Cleared even after ProcessPolygon caught a triangulation failure. A failing shape is
        // therefore not retried until it is edited again, unless no mesh is assigned.
        Polygon.Modified = false;

        // Export happens only on a rebuild, after the mesh has been replaced.
        if (AutoExportToCollider && _collider2D != null)
        {
            Polygon.ExportToCollider(_collider2D);
        }
    }

    /// <summary>
    /// Limits the triangulation warning to one per run of failures; a successful rebuild resets it.
    /// </summary>
    private bool didShowWarning;

    /// <summary>
    /// Builds the whole mesh anew. The triangulated fill goes into slot 0, then the bands along
    /// every facing run of each displacement go into slot di + 1, and finally the result is swapped
    /// into the MeshFilter. Only ApplicationException is caught, and when it is, the old mesh stays
    /// in place.
    /// </summary>
    private void ProcessPolygon()
    {
        try
        {
            bool[] signCache = null;
            List<List<int>> surfaces = null;
            var currentRotation = 0f;

            // One slot for the fill plus one per displacement.
            var meshFactory = new MeshFactory(Displacements.Length + 1, transform);
            var vertices = Polygon.Vertices;

            // The local-space position of the world origin. Subtracting it from local points
            // anchors texture coordinates to the world origin instead of this object. For example,
            // with no rotation or scale and the object at (5, 0), texOffset is (-5, 0) and the
            // local point (1, 0) maps to (6, 0).
            Vector2 texOffset = transform.InverseTransformPoint(new Vector3());

            var triangles = Triangulation.Triangulation2D.Triangulate(
                new Polygon(
                    vertices.Select(v => v.Position)
                    )
                );

            // Each triangle becomes one entry in three parallel lists: UVs, positions at z 0, and
            // a strength of 1 per corner.
            var meshUvs = triangles.Select(l => l.Select(v => v-texOffset).ToArray()).ToList();
            var meshVerts = triangles.Select(l => l.Select(v => (Vector3)v).ToArray()).ToList();
            var meshStrengths = triangles.Select(l => l.Select(v => 1.0f).ToArray()).ToList();
            
            meshFactory.AddTriangles(0, meshVerts, transform, meshStrengths, meshUvs);

            //
            // Normal for the current line
            var meshLerp = new Vector2(0, 1);

            for (int di = 0; di < Displacements.Length; di++)
            {
                var displacement = Displacements[di];
                //
                // I try to use the cached rotation direction and signs as much as possible,
                // because this code is executed a lot
                if (signCache == null || surfaces == null || !Mathf.Approximately(currentRotation, displacement.Angle))
                {
                    // Recomputed only when Angle differs from the previous displacement's. Angles
                    // 0, 0, 90 therefore compute the signs twice, while 0, 90, 0 compute them
                    // three times.
                    currentRotation = displacement.Angle;
                    var sin = Mathf.Sin(currentRotation * Mathf.Deg2Rad);
                    var cos = Mathf.Cos(currentRotation * Mathf.Deg2Rad);
                    // (sin, cos) points along +y at Angle 0 and along +x at Angle 90. It is the
                    // direction edges must face and the direction band corners are moved along.
                    meshLerp = new Vector2(sin, cos);
                    signCache = CalculateSigns(sin, cos);
                    surfaces = CalculateSurfaces(signCache);
                }

                // A surface is the index of the non-facing edge before a run, followed by the
                // index of each facing edge in the run; see CalculateSurfaces.
                foreach (var surface in surfaces)
                {
                    var firstIdx = surface[0];
                    // Edge k runs from vertex k to vertex k + 1, so start is the first vertex of
                    // the run's first facing edge. p1Start and p2Start are that vertex moved S and
                    // E units along the direction, times its offset.
                    var start = WrapGet(vertices, firstIdx + 1);
                    var startOffset = start.DisplacementOffsets[di];
                    var p1Start = start.Position + meshLerp * displacement.S * startOffset;
                    var p2Start = start.Position + meshLerp * displacement.E * startOffset;

                    // stillInBounds to start is the non-facing edge before the run, and start to
                    // oneBefore is the run's first edge. When IntersectLines finds where the
                    // shifted first edge crosses the preceding edge's line, the band's first
                    // corners move there, so the band ends on that neighbouring edge.
                    var stillInBounds = WrapGet(vertices, firstIdx);
                    var oneBefore = WrapGet(vertices, firstIdx + 2);
                    var oneBeforeS = oneBefore.Position + meshLerp * displacement.S;
                    Vector2 intersectionS;
                    if (IntersectLines(stillInBounds.Position, start.Position, p1Start, oneBeforeS, out intersectionS))
                    {
                        p1Start = intersectionS;
                    }

                    var oneBeforeE = oneBefore.Position + meshLerp * displacement.E;
                    Vector2 intersectionE;
                    if (IntersectLines(stillInBounds.Position, start.Position, p2Start, oneBeforeE, out intersectionE))
                    {
                        p2Start = intersectionE;
                    }

                    // prevdelta and delta hold the distance walked along the run so far, which
                    // serves as the U coordinate when FlowTexture is set.
                    var prevdelta = 0f;
                    meshVerts = new List<Vector3[]>();
                    meshStrengths = new List<float[]>();
                    meshUvs = new List<Vector2[]>();
                    // Each step draws edge prevIdx, from prev to the new start. The band corners
                    // carry over, so neighbouring quads share their corners at the common vertex.
                    // No mitre is needed between facing edges, because every corner is moved along
                    // the same direction.
                    for (int i = 1; i < surface.Count; i++)
                    {
                        var prevIdx = surface[i];
                        var prev = start;
                        var p1 = p1Start;
                        var p2 = p2Start;

                        start = WrapGet(vertices, prevIdx + 1);
                        startOffset = start.DisplacementOffsets[di];
                        p1Start = start.Position + meshLerp * displacement.S * startOffset;
                        p2Start = start.Position + meshLerp * displacement.E * startOffset;

                        // Only the run's last edge is followed by a non-facing edge. Its end
                        // corners are pulled onto the line of that next edge, matching how the
                        // start of the run was clipped.
                        if (!WrapGet(signCache, prevIdx + 1))
                        {
                            // change vertices
                            var oneAfter = WrapGet(vertices, prevIdx + 2);
                            Vector2 intersecionS;
                            if (IntersectLines(start.Position, oneAfter.Position, p1, p1Start, out intersecionS))
                            {
                                p1Start = intersecionS;
                            }

                            Vector2 intersecionE;
                            if (IntersectLines(start.Position, oneAfter.Position, p2, p2Start, out intersecionE))
                            {
                                p2Start = intersecionE;
                            }
                        }

                        // For example, edges of length 2 then 3 give U ranges of 0 to 2 and 2 to
                        // 5.
                        var delta = prevdelta + Vector2.Distance(start.Position, prev.Position);

                        // These are the V coordinates of the S line and the E line, with the
                        // polygon edge at V 0. Without ScaleWidth they are S and E themselves.
                        // With it, the E line is at 1 and the S line at S / E; for example, S -0.1
                        // and E -0.3 give 0.333 and 1, and 0 is used when E is about zero.
                        var scaleDelta = displacement.ScaleWidth ? (Math.Abs(displacement.E) > float.Epsilon ? displacement.S / displacement.E : 0) : displacement.S;
                        var scaleFinal = displacement.ScaleWidth ? 1 : displacement.E;

                        // Strip between the polygon edge and the S line, skipped when S is zero.
                        // Its corners are prev, start, p1Start and p1 in order, split into two
                        // triangles at full strength.
                        if (Math.Abs(displacement.S) > float.Epsilon)
                        {
                            var q1 = new Vector2(prevdelta, 0);
                            var q2 = new Vector2(delta, 0);
                            var q3 = new Vector2(delta, scaleDelta);
                            var q4 = new Vector2(prevdelta, scaleDelta);

                            var p11 = displacement.O + new Vector3(prev.Position.x, prev.Position.y, 0);
                            var p22 = displacement.O + new Vector3(start.Position.x, start.Position.y, 0);
                            var p33 = displacement.O + new Vector3(p1Start.x, p1Start.y, 0);
                            var p44 = displacement.O + new Vector3(p1.x, p1.y, 0);

                            // Corners closer than 0.01 in x and y (squared 0.0001) count as equal,
                            // and any triangle with two equal corners is dropped; the Vector2
                            // casts ignore z. This catches corners collapsed by a zero offset or
                            // by clipping.
                            bool prevEqP2 = ((Vector2)(p11 - p22)).sqrMagnitude < 0.0001f;
                            bool prevEqP3 = ((Vector2)(p11 - p33)).sqrMagnitude < 0.0001f;
                            bool p2Eq3 = ((Vector2)(p22 - p33)).sqrMagnitude < 0.0001f;
                            bool prevEqP4 = ((Vector2)(p11 - p44)).sqrMagnitude < 0.0001f;
                            bool p3Eqp4 = ((Vector2)(p33 - p44)).sqrMagnitude < 0.0001f;

                            if (!prevEqP2 && !prevEqP3 && !p2Eq3)
                            {
                                meshVerts.Add(new Vector3[] {
                                        p11,
                                        p22,
                                        p33
                                });
                                meshStrengths.Add(new float[] { 1, 1, 1 });

                                // FlowTexture maps U along the edge and V across the band.
                                // Otherwise the fill's world-anchored mapping is reused, so the
                                // texture continues across the band.
                                meshUvs.Add(displacement.FlowTexture ? new Vector2[]{
                                        q1,
                                        q2,
                                        q3
                                } : new Vector2[]{
                                        (Vector2)p11 - texOffset,
                                        (Vector2)p22 - texOffset,
                                        (Vector2)p33 - texOffset
                                });
                            }
                            if (!prevEqP3 && !prevEqP4 && !p3Eqp4)
                            {
                                meshVerts.Add(new Vector3[] {
                                        p11,
                                        p33,
                                        p44
                                });
                                meshStrengths.Add(new float[] { 1, 1, 1 });

                                meshUvs.Add(displacement.FlowTexture ? new Vector2[]{
                                        q1,
                                        q3,
                                        q4
                                } : new Vector2[] {
                                        (Vector2)p11 - texOffset,
                                        (Vector2)p33 - texOffset,
                                        (Vector2)p44 - texOffset
                                });
                            }
                        }

                        // Strip between the S line and the E line, skipped when they coincide.
                        // Strengths are 1 at the S line corners and 0 at the E line corners.
                        if (Math.Abs(displacement.E - displacement.S) > float.Epsilon)
                        {
                            var q1 = new Vector2(prevdelta, scaleDelta);
                            var q2 = new Vector2(delta, scaleDelta);
                            var q3 = new Vector2(delta, scaleFinal);
                            var q4 = new Vector2(prevdelta, scaleFinal);

                            var p11 = displacement.O + new Vector3(p1.x, p1.y, 0);
                            var p22 = displacement.O + new Vector3(p1Start.x, p1Start.y, 0);
                            var p33 = displacement.O + new Vector3(p2Start.x, p2Start.y, 0);
                            var p44 = displacement.O + new Vector3(p2.x, p2.y, 0);

                            bool prevEqP2 = ((Vector2)(p11 - p22)).sqrMagnitude < 0.0001f;
                            bool prevEqP3 = ((Vector2)(p11 - p33)).sqrMagnitude < 0.0001f;
                            bool p2Eq3 = ((Vector2)(p22 - p33)).sqrMagnitude < 0.0001f;
                            bool prevEqP4 = ((Vector2)(p11 - p44)).sqrMagnitude < 0.0001f;
                            bool p3Eqp4 = ((Vector2)(p33 - p44)).sqrMagnitude < 0.0001f;

                            if (!prevEqP2 && !prevEqP3 && !p2Eq3)
                            {
                                meshVerts.Add(new Vector3[]{
                                        p11,
                                        p22,
                                        p33
                                });
                                meshStrengths.Add(new float[] { 1, 1, 0 });

                                meshUvs.Add(displacement.FlowTexture ? new Vector2[] {
                                        q1,
                                        q2,
                                        q3
                                } : new Vector2[]{
                                        (Vector2)p11 - texOffset,
                                        (Vector2)p22 - texOffset,
                                        (Vector2)p33 - texOffset
                                });
                            }
                            if (!prevEqP3 && !prevEqP4 && !p3Eqp4)
                            {
                                meshVerts.Add(new Vector3[]{
                                        p11,
                                        p33,
                                        p44
                                });
                                meshStrengths.Add(new float[] { 1, 0, 0 });

                                meshUvs.Add(displacement.FlowTexture ? new Vector2[]{
                                        q1,
                                        q3,
                                        q4
                                } : new Vector2[]{
                                        (Vector2)p11 - texOffset,
                                        (Vector2)p33 - texOffset,
                                        (Vector2)p44 - texOffset
                                });
                            }
                        }

                        // The next edge starts its U where this one ended.
                        prevdelta = delta;
                    }

                    //
                    // This is where the final surface gets pushed to the mesh
                    meshFactory.AddTriangles(di + 1, meshVerts, transform, meshStrengths, meshUvs);
                }
            }

            // The mesh is named after the GameObject. Whatever mesh the filter holds is destroyed
            // before the new one is assigned, using DestroyImmediate because Destroy cannot be
            // used in edit mode.
            var mesh = meshFactory.ProduceMesh(gameObject.name);
            if (_filter.sharedMesh != null)
            {
                DestroyImmediate(_filter.sharedMesh);
            }

            _filter.sharedMesh = mesh;
            didShowWarning = false;
        }
        catch (ApplicationException e)
        {
            if (!didShowWarning)
            {
                Debug.LogWarningFormat("The triangulator failed to generate a mesh: {0}", e.Message);
                didShowWarning = true;
            }
        }
    }

    /// <summary>
    /// signs[i] is true when edge i, from vertex i to vertex i + 1, faces the direction (s, c). The
    /// edge vector is dotted with (c, -s), which is that direction turned a quarter clockwise; for
    /// a clockwise ring this tests whether the edge's outer side faces it. For the default triangle
    /// at Angle 0 the dot products are 1, -2 and 1, giving true, false, true.
    /// </summary>
    private bool[] CalculateSigns(float s, float c)
    {
        var vertices = Polygon.Vertices;

        //
        // It's cheap enough to calculate which sides of the mesh are facing
        var signCache = new bool[vertices.Count];
        for (int i = 0; i < vertices.Count; i++)
        {
            var prev = vertices[i];
            var start = WrapGet(vertices, i + 1);
            var pSide = start.Position - prev.Position;
            var angle = pSide.x * c - pSide.y * s;
            signCache[i] = angle > 0;
        }

        return signCache;
    }

    /// <summary>
    /// Splits the ring of signs into runs of consecutive true edges. Each run is returned as the
    /// index of the false edge just before it, followed by the run's edge indices in order. For
    /// signs true, false, true the result is one surface, [1, 2, 0].
    /// </summary>
    private List<List<int>> CalculateSurfaces(bool[] signs)
    {
        var surfaces = new List<List<int>>();

        //
        // Pre-fetch the first contiguous set of vertices
        var currentIndex = 0;
        // Looks for the first index whose edge is false and whose next edge is true, which marks
        // the position just before a run. If no such index exists, every edge has the same sign
        // and the error below is logged.
        while ((WrapGet(signs, currentIndex) || !WrapGet(signs, currentIndex + 1)) && currentIndex < signs.Length)
        {
            currentIndex++;
        }

        if (currentIndex >= signs.Length)
        {
            Debug.LogError("The path is invalid?!");
        }

        //
        // Iterate over the surface
        var iterations = 0;
        // iterations counts steps around the ring, so the walk stops after one full lap even when
        // runs wrap past the last index.
        do
        {
            //
            // Find the start of the next surface
            while ((WrapGet(signs, currentIndex) || !WrapGet(signs, currentIndex + 1)) && iterations < signs.Length)
            {
                currentIndex = (currentIndex + 1) % signs.Length;
                iterations++;
            }
            // No further run start was found within the lap, so every run has been collected.
            if (iterations >= signs.Length) break;

            //
            // We now have a starting point, we will add each index along until we reach the end of the strip
            // The strip should always starts in the 'up' position, e.g. inwards-facing shape
            var surfaceIndices = new List<int>();
            surfaces.Add(surfaceIndices);
            surfaceIndices.Add(currentIndex);
            // Extends the run while the following edge still faces. The first index added is the
            // successor of the false edge, which is the run's first facing edge.
            do
            {
                currentIndex = (currentIndex + 1) % signs.Length;
                iterations++;
                surfaceIndices.Add(currentIndex);
            }
            while (WrapGet(signs, currentIndex + 1) && iterations < signs.Length);

            //
            // Loop around to the 'down' portion of the shape
            // The polygon may be concave, e.g. more than one segment or strip

        } while (iterations < signs.Length);

        return surfaces;
    }

    /// <summary>
    /// Maps any index from -Count upward into range. With 3 items, index 4 reads item 1 and index
    /// -1 reads item 2. An empty list throws a DivideByZeroException.
    /// </summary>
    private static T WrapGet<T>(IList<T> array, int index)
    {
        return array[(index + array.Count) % array.Count];
    }

    /// <summary>
    /// When the object is selected, draws the closed outline in world space, including the edge
    /// from the last vertex back to the first.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        var prevColour = Gizmos.color;
        Gizmos.color = Color.blue;
        for (int i = 0; i < Polygon.VertexCount; i++)
        {
            var srcPos = transform.TransformPoint(Polygon.Vertices[i].Position);
            var nextPos = transform.TransformPoint(Polygon.Vertices[(i + 1) % Polygon.VertexCount].Position);
            Gizmos.DrawLine(srcPos, nextPos);
        }
        Gizmos.color = prevColour;
    }
}
