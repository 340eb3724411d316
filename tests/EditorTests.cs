/*
 * Checks that PolygonTerrain's Polygon field is drawn read-only. The test takes the field's one
 * PropertyAttribute and finds the single type in the drawer's assembly whose CustomPropertyDrawer
 * names that attribute type. It then runs that drawer's height and OnGUI calls on a serialized
 * property and reads back from EditorGUI.Drawn the one field that was drawn.
 */
using System;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;

public class EditorTests : Play
{
    [Fact]
    public void ThePolygonFieldIsDrawnReadOnly()
    {
        var field = typeof(PolygonTerrain).GetField("Polygon");
        var attribute = field.GetCustomAttributes(typeof(PropertyAttribute), true).Single();
        var drawerType = typeof(ReadOnlyInInspectorDrawer).Assembly.GetTypes().Single(t =>
            t.GetCustomAttributes(typeof(CustomPropertyDrawer), false).Any(a => ((CustomPropertyDrawer)a).type == attribute.GetType()));
        var drawer = (PropertyDrawer)Activator.CreateInstance(drawerType);
        var property = new SerializedProperty(new GameObject("Ground", typeof(PolygonTerrain)).GetComponent<PolygonTerrain>(), "Polygon");
        var label = new GUIContent("Polygon");
        EditorGUI.Drawn.Clear();

        var height = drawer.GetPropertyHeight(property, label);
        drawer.OnGUI(new Rect(0, 0, 300, height), property, label);

        var drawn = EditorGUI.Drawn.Single();
        Assert.False(drawn.enabled);
        Assert.True(drawn.includeChildren);
        // The reported height is three single lines and is the full height given to the drawn
        // field; GUI.enabled must be on again once drawing is over.
        Assert.Equal(3 * EditorGUI.singleLineHeight, height);
        Assert.Equal(height, drawn.position.height);
        Assert.Same(property, drawn.property);
        Assert.True(GUI.enabled);
    }
}
