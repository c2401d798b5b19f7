using System;
using System.Globalization;
using System.Xml;

namespace Ralralin
{
    /// <summary>
    /// Reading and writing of the XML settings and documents. Values are written in the invariant XML forms
    /// (XmlConvert) so they read back whatever the culture.
    /// </summary>
    public static class XmlUtilities
    {
        /// <summary>
        /// Leaves the reader on the end tag of the unknown category, like the owners of the known ones do.
        /// </summary>
        public static void ReadUnknownElementCategory(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
            int depth = reader.Depth;
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
            }
        }

        /// <summary>
        /// Moves the reader past the element it is on.
        /// </summary>
        public static void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }

        /// <summary>
        /// Opens the element of a settings category; the caller closes it.
        /// </summary>
        public static void WriteCategorySettingsHeader(XmlWriter writer, string categoryName)
        {
            writer.WriteStartElement("Category");
            writer.WriteAttributeString("Category", categoryName);
        }

        public static void WriteElement(XmlWriter writer, string name, string value)
        {
            writer.WriteElementString(name, value ?? "");
        }

        public static void WriteElement(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value));
        }

        public static void WriteElement(XmlWriter writer, string name, int value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value));
        }

        public static void WriteElement(XmlWriter writer, string name, double value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value));
        }

        public static void WriteElement(XmlWriter writer, string name, DateTime value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind));
        }

        /// <summary>
        /// Writes the values separated by spaces, each with the format given, or round-trip when there is none.
        /// </summary>
        public static void WriteElement(XmlWriter writer, string name, double[] values, string format)
        {
            string[] texts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                texts[i] = values[i].ToString(format ?? "R", CultureInfo.InvariantCulture);
            writer.WriteElementString(name, string.Join(" ", texts));
        }

        public static double[] ReadElementDoubleTab(XmlReader reader)
        {
            return ParseDoubles(reader.ReadElementContentAsString(), ' ');
        }

        /// <summary>
        /// The older files separated the values with semicolons.
        /// </summary>
        public static double[] ReadElementDoubleTab_old(XmlReader reader)
        {
            return ParseDoubles(reader.ReadElementContentAsString(), ';');
        }

        private static double[] ParseDoubles(string text, char separator)
        {
            string[] texts = text.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            double[] values = new double[texts.Length];
            for (int i = 0; i < texts.Length; i++)
                values[i] = double.Parse(texts[i], CultureInfo.InvariantCulture);
            return values;
        }
    }
}
