/*
 * Shortcuts for building LINQ to XML trees and for reading typed attribute values with a fallback.
 * The Add methods create the node, attach it to the given parent and return it so calls can chain.
 * Each ReadAttribute overload returns the default when the attribute is missing or its text does
 * not parse, and the default's type picks the overload.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace NormeVex.Xml
{
    public static class XmlUtils
    {
        public static XElement AddElement(XDocument doc, String name)
        {
            var node = new XElement(name);
            // An XDocument takes only one root element, so a second call on the same document
            // throws.
            doc.Add(node);
            return node;
        }

        public static XElement AddElement(XElement parent, String name)
        {
            var node = new XElement(name);
            parent.Add(node);
            return node;
        }

        public static XAttribute AddAttribute(XElement node, String name, Object value)
        {
            // XAttribute rejects a null value, so null is stored as an empty string; adding a name
            // the element already has throws.
            var attr = new XAttribute(name, value ?? String.Empty);
            node.Add(attr);
            return attr;
        }

        public static string ReadAttribute(XElement node, string name, string defaultValue)
        {
            if (node.HasAttributes)
            {
                var attr = node.Attribute(name);
                if (attr != null)
                {
                    return attr.Value;
                }
            }
            return defaultValue;
        }

        public static double ReadAttribute(XElement node, string name, double defaultValue)
        {
            if (node.HasAttributes)
            {
                var attr = node.Attribute(name);
                if (attr != null)
                {
                    // AllowThousands lets "1,234.5" read as 1234.5, while text such as "abc" gives
                    // the default.
                    var value = defaultValue;
                    // Reads the invariant form that XAttribute writes, whatever the current culture.
                    if (Double.TryParse(attr.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                    {
                        return value;
                    }
                }
            }
            return defaultValue;
        }

        public static int ReadAttribute(XElement node, string name, int defaultValue)
        {
            if (node.HasAttributes)
            {
                var attr = node.Attribute(name);
                if (attr != null)
                {
                    var value = defaultValue;
                    // Uses the current culture and integer style, so "1.5" gives the default.
                    if (Int32.TryParse(attr.Value, out value))
                    {
                        return value;
                    }
                }
            }
            return defaultValue;
        }

        public static T ReadAttribute<T>(XElement node, string name, T defaultValue) where T : struct
        {
            if (node.HasAttributes)
            {
                var attr = node.Attribute(name);
                if (attr != null)
                {
                    T value = defaultValue;
                    // Accepts a name, a comma-separated list of names or a number, matching case
                    // exactly; "42" succeeds even when no member has that value. A struct that is
                    // not an enum makes TryParse throw.
                    if (Enum.TryParse<T>(attr.Value, out value))
                    {
                        return value;
                    }
                }
            }
            return defaultValue;
        }
    }
}
