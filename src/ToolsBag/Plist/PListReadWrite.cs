using System.Collections.Generic;
using Claunia.PropertyList;

namespace ToolsBag.Plist
{
    /// <summary>
    /// Reads XML and binary plists into plain objects: Dictionary&lt;string, object&gt; with its
    /// keys in file order, List&lt;object&gt;, string, byte[], long, double, bool and DateTime.
    /// A UID reads as the one-entry dictionary {"CF$UID": n}.
    /// </summary>
    public static class PListReadWrite
    {
        public static object readPlist(byte[] data)
        {
            return ToObject(PropertyListParser.Parse(data));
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
                case NSSet set:
                    return ToList(set);
                case NSString text:
                    return text.Content;
                case NSData data:
                    return data.Bytes;
                case NSNumber number:
                    if (number.isBoolean())
                    {
                        return number.ToBool();
                    }
                    return number.isInteger() ? number.ToLong() : (object)number.ToDouble();
                case NSDate date:
                    return date.Date;
                case UID uid:
                    return new Dictionary<string, object> { { "CF$UID", (long)uid.ToUInt64() } };
                default:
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
