/*
 * Caches the lookup of attribute T on a member, keyed by the member together with the inherit
 * flag, so each pair is queried only once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jalledex
{
    public static class FieldAttributePool<T> where T : Attribute
    {
        private static Dictionary<KeyValuePair<MemberInfo, bool>, T> attributeMap 
            = new Dictionary<KeyValuePair<MemberInfo, bool>, T>();

        public static T GetCustomAttribute(MemberInfo info, bool inherit = false)
        {
            T attribute;
            var key = new KeyValuePair<MemberInfo, bool>(info, inherit);
            if (!attributeMap.TryGetValue(key, out attribute))
            {
                attribute = Attribute.GetCustomAttribute(info, typeof(T), inherit) as T;
                // A missing attribute is stored as null too, so later misses skip the reflection
                // call.
                attributeMap.Add(key, attribute);
            }

            return attribute;
        }
    }
}
