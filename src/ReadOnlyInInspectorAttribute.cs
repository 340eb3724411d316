/*
 * An empty marker attribute; PolygonTerrain places it on its Polygon field.
 */
using UnityEngine;

public class ReadOnlyInInspectorAttribute : PropertyAttribute
{

}
