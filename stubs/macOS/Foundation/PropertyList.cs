// Stand-in (macOS frameworks): reads and writes XML property lists (Info.plist, the user defaults file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Foundation
{
    /// <summary>
    /// Only XML property lists are read and written, whereas Foundation also reads the binary form.
    /// </summary>
    static class PropertyList
    {
        internal static NSDictionary ReadDictionary(string path)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            var document = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(path, settings))
            {
                document.Load(reader);
            }
            var root = document.DocumentElement?.SelectSingleNode("dict") as XmlElement;
            return root == null ? new NSDictionary() : (NSDictionary)ReadValue(root);
        }

        static NSObject ReadValue(XmlElement element)
        {
            switch (element.Name)
            {
                case "dict":
                    var dictionary = new NSDictionary();
                    string key = null;
                    foreach (XmlNode node in element.ChildNodes)
                    {
                        if (node is not XmlElement child)
                        {
                            continue;
                        }
                        if (child.Name == "key")
                        {
                            key = child.InnerText;
                        }
                        else if (key != null)
                        {
                            dictionary.Items[new NSString(key)] = ReadValue(child);
                            key = null;
                        }
                    }
                    return dictionary;
                case "array":
                    var array = new NSArray();
                    foreach (XmlNode node in element.ChildNodes)
                    {
                        if (node is XmlElement child)
                        {
                            array.Items.Add(ReadValue(child));
                        }
                    }
                    return array;
                case "true":
                    return new NSNumber(true);
                case "false":
                    return new NSNumber(false);
                case "integer":
                    return new NSNumber(long.Parse(element.InnerText.Trim(), CultureInfo.InvariantCulture));
                case "real":
                    return new NSNumber(double.Parse(element.InnerText.Trim(), CultureInfo.InvariantCulture));
                default:
                    // Any other element, <data> and <date> too, becomes an NSString of its text,
                    // whereas Foundation gives NSData and NSDate.
                    return new NSString(element.InnerText);
            }
        }

        internal static void WriteDictionary(string path, IDictionary<string, NSObject> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + "." + Guid.NewGuid().ToString("N");
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var writer = XmlWriter.Create(temp, settings))
            {
                writer.WriteStartDocument();
                writer.WriteDocType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null);
                writer.WriteStartElement("plist");
                writer.WriteAttributeString("version", "1.0");
                writer.WriteStartElement("dict");
                foreach (var pair in values)
                {
                    writer.WriteElementString("key", pair.Key);
                    if (pair.Value is NSNumber number)
                    {
                        // Every number, a boolean too, is written as <integer>, whereas Foundation
                        // writes <true/> or <false/> for a boolean; a nested dictionary or array
                        // becomes a <string> of its ToString.
                        writer.WriteElementString("integer", number.ToString());
                    }
                    else
                    {
                        writer.WriteElementString("string", pair.Value?.ToString() ?? string.Empty);
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            File.Move(temp, path, true);
        }
    }
}
