/*
 * Converts between Claunia.PropertyList node objects and plain .NET values in both directions.
 * Reading parses the bytes into an NSObject tree that ToObject walks recursively. Writing builds a
 * tree through ToNSObject, and the library serializes it as binary or XML. The withUid flag is
 * passed down the whole recursion, so only the binary writer turns {"CF$UID": n} dictionaries back
 * into UID objects.
 */
using System;
using System.Collections.Generic;
using Claunia.PropertyList;

namespace ToolsBag.Plist
{
    /// <summary>
    /// Reads XML and binary plists into plain objects: Dictionary&lt;string, object&gt; with its
    /// keys in file order, List&lt;object&gt;, string, byte[], long, double, bool and DateTime.
    /// A UID reads as the one-entry dictionary {"CF$UID": n}, and writes back as a UID.
    /// </summary>
    public static class PListReadWrite
    {
        public static object readPlist(byte[] data)
        {
            // PropertyListParser.Parse chooses the format from the bytes, so both XML and binary
            // data are accepted here.
            return ToObject(PropertyListParser.Parse(data));
        }

        /// <summary>
        /// The binary plist of such plain objects.
        /// </summary>
        public static byte[] writeBinaryPlist(object plistObject)
        {
            return BinaryPropertyListWriter.WriteToArray(ToNSObject(plistObject, true));
        }

        /// <summary>
        /// The XML plist of such plain objects; XML has no UID, so {"CF$UID": n} stays a dictionary.
        /// </summary>
        public static byte[] writeXmlPlist(object plistObject)
        {
            return System.Text.Encoding.UTF8.GetBytes(ToNSObject(plistObject, false).ToXmlPropertyList());
        }

        private static NSObject ToNSObject(object value, bool withUid)
        {
            switch (value)
            {
                case Dictionary<string, object> dictionary:
                    // Only a dictionary whose single entry is CF$UID becomes a UID, so {"CF$UID":
                    // 3} gives UID 3. A negative value makes Convert.ToUInt64 throw
                    // OverflowException.
                    if (withUid && dictionary.Count == 1 && dictionary.TryGetValue("CF$UID", out object uid))
                    {
                        return new UID(Convert.ToUInt64(uid));
                    }
                    NSDictionary result = new NSDictionary();
                    foreach (KeyValuePair<string, object> entry in dictionary)
                    {
                        result.Add(entry.Key, ToNSObject(entry.Value, withUid));
                    }
                    return result;
                case List<object> list:
                    NSArray array = new NSArray();
                    foreach (object item in list)
                    {
                        array.Add(ToNSObject(item, withUid));
                    }
                    return array;
                case string text:
                    return new NSString(text);
                case byte[] data:
                    return new NSData(data);
                case bool flag:
                    return new NSNumber(flag);
                case double real:
                    return new NSNumber(real);
                case DateTime date:
                    return new NSDate(date);
                default:
                    // Every other value goes through Convert.ToInt64. An int is written as an
                    // integer and reads back as long, null is written as 0, and a type that cannot
                    // convert throws.
                    return new NSNumber(Convert.ToInt64(value));
            }
        }

        private static object ToObject(NSObject plistObject)
        {
            switch (plistObject)
            {
                case NSDictionary dictionary:
                    Dictionary<string, object> result = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, NSObject> entry in dictionary)
                    {
                        result[entry.Key] = ToObject(entry.Value);
                    }
                    return result;
                case NSArray array:
                    return ToList(array);
                // A set is read as a list, so reading and writing it again gives an array.
                case NSSet set:
                    return ToList(set);
                case NSString text:
                    return text.Content;
                case NSData data:
                    return data.Bytes;
                case NSNumber number:
                    // Booleans come back as bool, integers as long and other numbers as double,
                    // which are the types ToNSObject maps back.
                    if (number.isBoolean())
                    {
                        return number.ToBool();
                    }
                    return number.isInteger() ? number.ToLong() : (object)number.ToDouble();
                case NSDate date:
                    return date.Date;
                case UID uid:
                    // The UID value is kept as long, which the dictionary branch of ToNSObject
                    // converts back with Convert.ToUInt64.
                    return new Dictionary<string, object> { { "CF$UID", (long)uid.ToUInt64() } };
                default:
                    // Any other node type reads as null, which ToNSObject would write as integer
                    // 0.
                    return null;
            }
        }

        private static List<object> ToList(System.Collections.IEnumerable items)
        {
            List<object> list = new List<object>();
            foreach (NSObject item in items)
            {
                list.Add(ToObject(item));
            }
            return list;
        }
    }
}
