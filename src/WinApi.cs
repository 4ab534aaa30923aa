/*
 * Copies machine identifiers from a marshaled CpuIdData record into SystemSerialNumber, which
 * decides whether the combined serial looks usable, and turns XML property-list text into nested
 * dictionaries, lists and scalars. The two classes share no state. PlistParser.Parse loads the
 * XML, picks the root dict or array, and then recurses through ParseValue and ParseDict.
 */
using basehead.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

namespace Usb.Events
{
    public class SystemSerialNumber
    {
        /// <summary>
        /// 基于 CPU 的唯一标识符（通常由制造商或 CPU ID 生成）
        /// </summary>
        public string CPUId { get; internal set; }
        /// <summary>
        /// 主板 UUID（唯一标识符）
        /// </summary>
        public string UUID { get; internal set; }
        /// <summary>
        /// 处理器序列号（需启用支持）
        /// </summary>
        public string PSN { get; internal set; }
        /// <summary>
        ///  integrated sn
        /// </summary>
        public string SerialNumber { get; internal set; }
        /// <summary>
        /// （让其他）可用的序列号
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                // All conditions must hold: the serial is non-empty and begins with CPUId, and PSN
                // is non-empty, does not begin with "Default" and has no "/". For example, a PSN
                // of "Default string" gives false even when the serial is valid.
                if (!string.IsNullOrEmpty(SerialNumber) && SerialNumber.StartsWith(CPUId) &&
                    !string.IsNullOrEmpty(PSN) &&
                    !PSN.StartsWith("Default") && !PSN.Contains("/"))
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// Copies the four struct fields unchanged, so empty or null values from the source carry
        /// straight into the properties.
        /// </summary>
        internal SystemSerialNumber(CpuIdData data)
        {
            CPUId = data.CPUId;
            UUID = data.UUID;
            PSN = data.PSN;
            SerialNumber = data.SerialNumber;
        }

        /// <summary>
        /// Returns the combined serial, which may be null or empty when IsAvailable is false.
        /// </summary>
        public override string ToString()
        {
            return SerialNumber;
        }
    }
    
    internal class PlistParser
    {
        public static object? Parse(string text)
        {
            var doc = new System.Xml.XmlDocument();
            // Without a resolver, the text cannot make the parser fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(text);
            return ParseRoot(doc);
        }

        private static object? ParseRoot(System.Xml.XmlDocument doc)
        {
            // A root dict is chosen before an array, and a plist with neither is rejected.
            var root = doc.SelectSingleNode("/plist/dict") ?? doc.SelectSingleNode("/plist/array");
            if (root == null)
                throw new Exception("Invalid plist: root must be <dict> or <array>.");
            return ParseValue(root);
        }

        private static Dictionary<string, object> ParseDict(System.Xml.XmlNode dictNode)
        {
            var dict = new Dictionary<string, object>();
            System.Xml.XmlNode? currentKey = null;

            foreach (System.Xml.XmlNode child in dictNode.ChildNodes)
            {
                // A key is paired with the next non-key sibling. A key followed by another key
                // loses its value, values seen before any key are dropped, and a repeated key
                // keeps the last value.
                if (child.Name == "key")
                {
                    currentKey = child;
                }
                else if (currentKey != null)
                {
                    dict[currentKey.InnerText] = ParseValue(child);
                    currentKey = null;
                }
            }

            return dict;
        }

        private static object? ParseValue(System.Xml.XmlNode node)
        {
            switch (node.Name)
            {
                case "string":
                    return node.InnerText;
                case "integer":
                    // Uses the current culture and throws on text that is not numeric or does not
                    // fit in a long.
                    return long.Parse(node.InnerText);
                case "real":
                    // Invariant culture makes "1.5" parse the same under any locale.
                    return double.Parse(node.InnerText, CultureInfo.InvariantCulture);
                case "true":
                    return true;
                case "false":
                    return false;
                case "dict":
                    return ParseDict(node);
                case "array":
                    var list = new List<object>();
                    foreach (System.Xml.XmlNode item in node.ChildNodes)
                    {
                        list.Add(ParseValue(item));
                    }
                    return list;
                // Unrecognised element names yield null, so they appear as null entries in lists
                // and dictionaries.
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// CPU ID 数据结构体
    /// </summary>
    internal struct CpuIdData
    {
        // CPUId：基于 CPU 的唯一标识符（通常由制造商或 CPU ID 生成）
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string CPUId;

        // UUID：主板 UUID（唯一标识符）
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string UUID;

        // PSN：处理器序列号（需 CPU 支持）
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string PSN;

        // SerialNumber：组合后的唯一 SN
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string SerialNumber;
    }
}
