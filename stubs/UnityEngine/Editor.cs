/*
 * Stand-in for Unity: the few inspector members the editor scripts call. Nothing is drawn:
 * EditorGUI keeps each field it was asked to draw, with whether GUI was enabled then, so it can be
 * read back. A property is one line high, plus a line for each serialized child when children
 * are included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEngine
{
    public static class GUI
    {
        public static bool enabled = true;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }
}

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        public readonly Type type;
        public CustomPropertyDrawer(Type type) { this.type = type; }
    }

    public abstract class PropertyDrawer
    {
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) { EditorGUI.PropertyField(position, property, label, false); }
        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label) { return EditorGUI.GetPropertyHeight(property, label, false); }
    }

    /// <summary>A field of an object, as the inspector shows it.</summary>
    public class SerializedProperty
    {
        public readonly object target;
        public readonly string name;

        public SerializedProperty(object target, string name) { this.target = target; this.name = name; }

        public object value { get { return target.GetType().GetField(name).GetValue(target); } }

        /// <summary>The fields of the value that are serialized: public or [SerializeField], and not [NonSerialized].</summary>
        public string[] children
        {
            get
            {
                var v = value;
                if (v == null || v is string || v.GetType().IsPrimitive) return new string[0];
                return v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                    .Select(f => f.Name).ToArray();
            }
        }
    }

    public static class EditorGUI
    {
        public const float singleLineHeight = 16;

        public struct Drawing
        {
            public Rect position;
            public SerializedProperty property;
            public GUIContent label;
            public bool includeChildren;
            public bool enabled;
        }

        public static readonly List<Drawing> Drawn = new List<Drawing>();

        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label, bool includeChildren)
        {
            Drawn.Add(new Drawing { position = position, property = property, label = label, includeChildren = includeChildren, enabled = GUI.enabled });
            return includeChildren && property.children.Length > 0;
        }

        public static float GetPropertyHeight(SerializedProperty property, GUIContent label, bool includeChildren)
        {
            return singleLineHeight * (1 + (includeChildren ? property.children.Length : 0));
        }
    }
}
