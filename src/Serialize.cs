/*
 * Stores named values for custom serialization as an ordered list of single-entry Hashtables. Each
 * value is converted with JsonSerializer using a shared context. SetValue skips nulls and appends.
 * GetValue scans in order and deserializes the first entry whose key matches to the requested
 * type, returning null if none does. SerializeAttribute marks fields.
 */
using System;
using System.Collections;

namespace Jalledex
{
    public struct SerializationInfo {

        ArrayList list;
        object context;

        internal SerializationInfo(ArrayList list, object context) {
            this.list = list;
            this.context = context; 
        }

        public void SetValue(string name, object value){
            // Null values are not stored, so reading them back gives null or default(T).
            if (value == null)
                return;
            
            object v = JsonSerializer.SerializeObject(value, context);
            Hashtable temp = new Hashtable();
            temp[name] = v;
            // Entries are only appended, so with a repeated name the first stored one wins on
            // lookup.
            list.Add(temp);
        }

        public T GetValue<T>(string name){
            object v = GetValue( name, typeof(T));
            if (v == null)
                return default(T);
            return (T)v;
        }

        public object GetValue(string name, Type type) {
            int c = list.Count;
            for (int i = 0; i < c; i++)
            {
                var table = list[i] as Hashtable;
                var iter = table.GetEnumerator();
                // Each table comes from SetValue and holds exactly one entry, so its first entry
                // is the key.
                iter.MoveNext();
                string item_key = iter.Key.ToString();
                if (name == item_key)
                {
                    return JsonSerializer.Deserialize(iter.Value,type, context);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// 这个类标记的字段将会被序列化
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeAttribute : Attribute
    {
    }

}
