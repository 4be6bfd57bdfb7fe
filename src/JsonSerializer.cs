/*
 * Converts values to and from the Hashtable/ArrayList tree: SerializeObject walks a value
 * recursively, and Deserialize rebuilds a value of a given type from such a tree. Both choose one
 * case per value, with plain values first, then ISerializable, then arrays and lists, then objects
 * whose fields carry SerializeAttribute, which SerializedFields finds with accessors from
 * MemberAccessorPool. The context is handed unchanged to every ISerializable call. Deserialize
 * converts with the invariant culture, so a double read back can fill an int or enum field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Jalledex
{
    /// <summary>
    /// Turns values into the tree MiniJson decodes to and back: Hashtable for objects (their
    /// [Serialize] fields), ArrayList for arrays, lists and ISerializable, plain values otherwise.
    /// Numbers may come back as double.
    /// </summary>
    public static class JsonSerializer
    {
        public static object SerializeObject(object value, object context)
        {
            // Strings, bools, enums, primitives and decimal are returned as they are; an enum
            // stays an enum value here.
            if (value == null || value is string || value is bool || value is Enum || value.GetType().IsPrimitive || value is decimal)
            {
                return value;
            }
            // ISerializable is tested before IList, so a type that is both writes itself through
            // its own Serialize, and the list given to its SerializationInfo is the result.
            ISerializable serializable = value as ISerializable;
            if (serializable != null)
            {
                ArrayList list = new ArrayList();
                serializable.Serialize(new SerializationInfo(list, context), context);
                return list;
            }
            IList items = value as IList;
            if (items != null)
            {
                ArrayList list = new ArrayList();
                foreach (object item in items)
                {
                    list.Add(SerializeObject(item, context));
                }
                return list;
            }
            Hashtable table = new Hashtable();
            foreach (KeyValuePair<string, MemberAccessor> field in SerializedFields(value.GetType()))
            {
                table[field.Key] = SerializeObject(field.Value.GetValue(value), context);
            }
            return table;
        }

        public static object Deserialize(object json, Type type, object context)
        {
            // Null passes through, and a target of object takes the subtree unchanged, which is
            // how a non-generic list keeps its Hashtable and ArrayList elements.
            if (json == null || type == typeof(object))
            {
                return json;
            }
            if (type.IsEnum)
            {
                // Decoded numbers come as double, so they go through Convert.ToInt64 first: 2.0
                // gives 2 and then the enum member of value 2, and Convert rounds, so 2.7 gives 3.
                return Enum.ToObject(type, Convert.ToInt64(json, CultureInfo.InvariantCulture));
            }
            if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
            {
                // ChangeType turns, for example, the double 3.0 into the int 3; the invariant
                // culture keeps the decimal point the same on every machine.
                return Convert.ChangeType(json, type, CultureInfo.InvariantCulture);
            }
            if (typeof(ISerializable).IsAssignableFrom(type))
            {
                // Passing true lets a type whose parameterless constructor is not public still be
                // created.
                ISerializable serializable = (ISerializable)Activator.CreateInstance(type, true);
                serializable.Deserialize(new SerializationInfo((ArrayList)json, context), context);
                return serializable;
            }
            // From here the tree must be an ArrayList for arrays and lists and a Hashtable for
            // other objects; any other shape throws when it is used.
            ArrayList list = json as ArrayList;
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    array.SetValue(Deserialize(list[i], type.GetElementType(), context), i);
                }
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                IList items = (IList)Activator.CreateInstance(type);
                // The element type is the first generic argument, so List<int> reads each element
                // as int; a non-generic list reads elements as object and keeps them as decoded.
                Type itemType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                foreach (object item in list)
                {
                    items.Add(Deserialize(item, itemType, context));
                }
                return items;
            }
            // Fields missing from the table keep what the constructor gave them, and keys with no
            // marked field are ignored.
            object obj = Activator.CreateInstance(type, true);
            Hashtable table = (Hashtable)json;
            foreach (KeyValuePair<string, MemberAccessor> field in SerializedFields(type))
            {
                if (table.ContainsKey(field.Key))
                {
                    field.Value.SetValue(obj, Deserialize(table[field.Key], field.Value.MemberType, context));
                }
            }
            return obj;
        }

        /// <summary>
        /// Yields the marked fields lazily in reflection order, each paired with the pool's
        /// accessor of the same name for the same binding flags; a marked field with no such
        /// accessor makes the indexer throw.
        /// </summary>
        static IEnumerable<KeyValuePair<string, MemberAccessor>> SerializedFields(Type type)
        {
            Dictionary<string, MemberAccessor> accessors = MemberAccessorPool.Instance.GetAccessors(type, MemberAccessorPool.InstanceFlags);
            foreach (FieldInfo field in type.GetFields(MemberAccessorPool.InstanceFlags))
            {
                if (FieldAttributePool<SerializeAttribute>.GetCustomAttribute(field) != null)
                {
                    yield return new KeyValuePair<string, MemberAccessor>(field.Name, accessors[field.Name]);
                }
            }
        }
    }
}
