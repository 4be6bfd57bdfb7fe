using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jalledex
{
    public class ReflectionEntry
    {
        /// <summary>
        /// Finds every static method tagged with ReflectionEntryAttribute in the loaded
        /// assemblies and invokes each of them once for every exported type.
        /// </summary>
        internal static void InitExportedTypes()
        {
            // All tagged methods are collected first, so every hook sees every exported type
            // whatever the assembly order.
            Dictionary<Assembly, Type[]> exportedTypesMap = new Dictionary<Assembly, Type[]>();
            List<MethodInfo> methods = new List<MethodInfo>();

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int j = 0; j < assemblies.Length; j++)
            {
                // Dynamic assemblies, and ones whose references can't load, can't list their
                // types; they are skipped.
                Type[] exportedTypes;
                try
                {
                    exportedTypes = assemblies[j].GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                exportedTypesMap.Add(assemblies[j], exportedTypes);

                for (int i = 0; i < exportedTypes.Length; i++)
                {
                    //Find all methods tagged as ReflectionEntry
                    MethodInfo[] allMethods = exportedTypes[i].GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

                    for (int k = 0; k < allMethods.Length; k++)
                    {
                        // Only static methods are scanned. Each tagged method must take exactly
                        // one Type parameter, or Invoke throws.
                        object attribute = Attribute.GetCustomAttribute(allMethods[k], typeof(ReflectionEntryAttribute));

                        if (attribute is ReflectionEntryAttribute)
                        {
                            methods.Add(allMethods[k]);
                        }
                    }
                }
            }

            //Invoke every tagged method once per exported type.
            foreach (var item in exportedTypesMap)
            {
                for (int j = 0; j < item.Value.Length; j++)
                {
                    for (int i = 0; i < methods.Count; i++)
                    {
                        // Makes hooks times types calls, for example 3 hooks and 2000 types give
                        // 6000. The first exception stops all remaining calls.
                        methods[i].Invoke(null, new object[] { item.Value[j] });
                    }
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ReflectionEntryAttribute : Attribute
    {
    }
}
