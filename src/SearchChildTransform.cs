/*
 * Breadth-first search of a Transform hierarchy, driven by a caller-supplied retriever that both
 * tests a node and outputs a value. SearchInChildren checks the root and its direct children, then
 * SearchFromChildren walks the deeper levels. The two static lists swap roles, one holding the
 * current level while the other collects the next. Every call shares those lists, so searches must
 * not run at the same time or nest, for example from inside a retriever.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalledex
{
    public static class SearchChildTransform
    {
        public delegate bool SearchRetriever<T>(Transform transform, out T value);

        static List<Transform> list = new List<Transform>();
        static List<Transform> nextList = new List<Transform>();

        public static bool SearchComponent<T>(Transform transform, out T component)
        {
            component = transform.GetComponent<T>();
            // Equals(null) also treats a destroyed UnityEngine.Object as not found, which the
            // plain null test misses.
            return component != null && !component.Equals(null);
        }
        public static SearchRetriever<Transform> CreateSearchChildTransfomDelegate(string name)
        {
            // Matches by exact name; value is set to the tested transform even when the name
            // differs, so only the bool tells whether it matched.
            return (Transform transform, out Transform value) =>
              {
                  value = transform;
                  return transform.name.Equals(name);
              };
        }
        static T SearchFromChildren<T>(List<Transform> list, List<Transform> nextList, SearchRetriever<T> retriever)
        {
            // An empty level means the whole tree was searched without a match, so default(T) is
            // returned.
            if (list.Count == 0)
            { //找不到
                return default(T);
            }
            T result;

            //在list的children中逐个查找
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < list[i].childCount; j++)
                {
                    Transform child = list[i].GetChild(j);
                    if (retriever(child, out result))
                    { //找到
                        return result;
                    }
                    else
                    { //记录下一层节点
                        nextList.Add(child);
                    }
                }
            }
            //遍历新children
            list.Clear();
            return SearchFromChildren(nextList, list, retriever);
        }
        /// <summary>
        /// 从子节点中查找
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="retriever"></param>
        /// <returns></returns>
        public static T SearchInChildren<T>(Transform transform, SearchRetriever<T> retriever)
        {
            T result;
            if (retriever(transform, out result))
            {//找到返回
                return result;
            }
            list.Clear();
            nextList.Clear();
            // Example: a root A with children B and D, and C under B, is tested in the order A, B,
            // D, C.
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                if (retriever(child, out result))
                { //找到
                    return result;
                }
                list.Add(child);
            }
            return SearchFromChildren<T>(list, nextList, retriever);
        }
    }
}
