using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Writes and reads settings values as child elements. Simple values are the element's text
/// (ToString, so bools are "True"/"False"); an int[] is comma-separated text; a Color has r, g,
/// b, a child elements; a string[] has one "item" child element per entry.
/// </summary>
public static class XMLHelper
{
    private static XmlElement AddChild(XmlElement parent, string name)
    {
        XmlElement element = parent.OwnerDocument.CreateElement(name);
        parent.AppendChild(element);
        return element;
    }

    public static void WriteNode(XmlElement parent, string name, string value)
    {
        AddChild(parent, name).InnerText = value ?? string.Empty;
    }

    public static void WriteNode(XmlElement parent, string name, bool value)
    {
        WriteNode(parent, name, value.ToString());
    }

    public static void WriteNode(XmlElement parent, string name, int value)
    {
        WriteNode(parent, name, value.ToString());
    }

    public static void WriteNode(XmlElement parent, string name, float value)
    {
        WriteNode(parent, name, value.ToString());
    }

    public static void WriteNode(XmlElement parent, string name, int[] value)
    {
        WriteNode(parent, name, string.Join(",", value));
    }

    public static void WriteNode(XmlElement parent, string name, Color value)
    {
        XmlElement element = AddChild(parent, name);
        WriteNode(element, "r", value.r);
        WriteNode(element, "g", value.g);
        WriteNode(element, "b", value.b);
        WriteNode(element, "a", value.a);
    }

    public static void WriteNode(XmlElement parent, string name, string[] value)
    {
        XmlElement element = AddChild(parent, name);
        foreach (string s in value)
        {
            WriteNode(element, "item", s);
        }
    }

    /// <summary>
    /// True when parent has a child element with this name.
    /// </summary>
    public static bool NodeExists(XmlNode parent, string childName)
    {
        return parent[childName] != null;
    }

    /// <summary>
    /// The text of the named child; a missing child throws, as reading a null node would.
    /// </summary>
    public static string ReadStringNode(XmlNode parent, string childName)
    {
        return parent[childName].InnerText;
    }

    public static int ReadIntNode(XmlNode parent, string childName)
    {
        return int.Parse(ReadStringNode(parent, childName));
    }

    private static float ReadFloatNode(XmlNode parent, string childName)
    {
        return float.Parse(ReadStringNode(parent, childName));
    }

    public static Color ReadColorNode(XmlNode parent, string childName)
    {
        XmlNode node = parent[childName];
        return new Color(ReadFloatNode(node, "r"), ReadFloatNode(node, "g"), ReadFloatNode(node, "b"), ReadFloatNode(node, "a"));
    }

    /// <summary>
    /// The entries written by WriteNode(string[]), or null when the child is missing.
    /// </summary>
    public static string[] ReadStringArrayNode(XmlNode parent, string childName)
    {
        XmlNode node = parent[childName];
        if (node == null)
        {
            return null;
        }
        List<string> result = new List<string>();
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element && child.Name == "item")
            {
                result.Add(child.InnerText);
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Parses "1,2,3"; empty text gives an empty array, and a bad number throws.
    /// </summary>
    public static int[] GetIntArrayFromCSV(string csv)
    {
        if (string.IsNullOrEmpty(csv.Trim()))
        {
            return new int[0];
        }
        string[] parts = csv.Split(',');
        int[] result = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            result[i] = int.Parse(parts[i].Trim());
        }
        return result;
    }
}
