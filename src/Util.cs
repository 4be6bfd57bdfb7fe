/*
 * Small helpers for components, reflection, text and scenes: a component lookup that adds one when
 * absent, a type lookup by class and assembly name, UTF-8 decoding, and making a loaded scene
 * active by its path.
 */
using System;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Jalledex
{
    public static class Util
    {
        public static T GetOrAddComponent<T>(GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            if (component == null)
            {
                component = go.AddComponent<T>();
            }
            return component;
        }

        /// <summary>
        /// Looks the type up in the loaded assembly of that name, else loads the assembly by name.
        /// Null when either is missing.
        /// </summary>
        public static Type GetType(string className, string dllName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // The first loaded assembly with that simple name decides, so a class missing
                // there gives null without trying Assembly.Load.
                if (assembly.GetName().Name == dllName)
                {
                    return assembly.GetType(className);
                }
            }
            try
            {
                // A missing or invalid assembly throws, which ends as null.
                return Assembly.Load(dllName).GetType(className);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string BytesToString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        public static void SetActiveSceneByPath(string path)
        {
            Scene scene = SceneManager.GetSceneByPath(path);
            // A path whose scene is not loaded gives an invalid Scene, and the active scene then
            // stays as it is.
            if (scene.IsValid())
            {
                SceneManager.SetActiveScene(scene);
            }
        }
    }
}
