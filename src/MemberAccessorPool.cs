/*
 * Singleton cache from a type and binding flags to a dictionary of accessors by member name, built
 * once from that type's fields and properties. It also supplies the instance flags, covering
 * public and non-public instance members, that AbstractPropertyObserver uses for its lookups.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Jalledex
{
    public class MemberAccessorPool : Singleton<MemberAccessorPool>
    {
        public static readonly BindingFlags InstanceFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Each entry is built the first time its type and flags are requested and then kept.
        /// </summary>
        protected Dictionary<Key, Value> typeAccessorMap = new Dictionary<Key, Value>();


        /// <summary>
        /// One key is reused for every lookup to avoid allocating, so lookups share a mutable
        /// object and must not run at the same time.
        /// </summary>
        protected Key tempKey = new Key(typeof(System.Type), 0);

        protected Value GetAssessorInfo(System.Type type, BindingFlags flags)
        {
            tempKey.type = type;
            tempKey.flags = flags;
            Value dic;
            typeAccessorMap.TryGetValue(tempKey, out dic);
            return dic;
        }

        public Dictionary<string, MemberAccessor> GetAccessors(System.Type type, BindingFlags flags)
        {
            Value accessorInfo = GetAssessorInfo(type, flags);
            if (accessorInfo == null)
            {
                accessorInfo = new Value(type.GetFields(flags), type.GetProperties(flags));
                // A fresh key is stored, since tempKey changes on the next lookup and would move
                // the entry's key under the dictionary.
                typeAccessorMap.Add(new Key(type, flags), accessorInfo);
            }
            return accessorInfo.members;
        }

        protected class Value
        {
            public Dictionary<string, MemberAccessor> members;
            public Value(FieldInfo[] fieldInfo, PropertyInfo[] propertyInfo)
            {
                members = new Dictionary<string, MemberAccessor>();
                for (int i = 0; i < fieldInfo.Length; i++)
                {
                    var accessor = MemberAccessor.Create(fieldInfo[i]);
                    // Add throws on a repeated name, so the whole build fails rather than keeping
                    // one of the two members.
                    members.Add(accessor.MemberInfo.Name, accessor);
                }
                for (int i = 0; i < propertyInfo.Length; i++)
                {
                    var accessor = MemberAccessor.Create(propertyInfo[i]);
                    members.Add(accessor.MemberInfo.Name, accessor);
                }
            }

            /// <summary>
            /// Null when no member of that name was found.
            /// </summary>
            public MemberAccessor GetMemberAccessor(string name)
            {
                MemberAccessor ret;
                members.TryGetValue(name, out ret);
                return ret;
            }
        }

        protected class Key
        {
            public System.Type type;
            public BindingFlags flags;
            public Key(System.Type type, BindingFlags flags)
            {
                this.type = type;
                this.flags = flags;
            }

            /// <summary>
            /// Keys are equal when type and flags match, so the same type asked with other flags
            /// gets its own entry.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }
                Key other = obj as Key;
                return type.Equals(other.type) && flags.Equals(other.flags);
            }

            public override int GetHashCode()
            {
                // XOR of both hashes, consistent with Equals.
                return type.GetHashCode() ^ flags.GetHashCode();
            }
        }
    }
}
