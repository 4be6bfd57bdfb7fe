using System.Collections.Generic;
using UnityEngine;

namespace Jalledex
{
    public abstract partial class BasePool<S,T>
    {
        /// <summary>
        /// Hands out an idle instance of the source through PopCache, or a new copy, and records
        /// it as in use so that Destroy puts it back in the source's cache list.
        /// </summary>
        protected virtual T InternalInstantiate(T source, Vector3 position, Quaternion rotation)
        {
            List<T> list;
            if (!gameObjectCache.TryGetValue(source, out list))
            {
                list = new List<T>();
                gameObjectCache.Add(source, list);
            }

            T instance = null;
            // Idle instances destroyed from outside (for example by a scene change) are dropped.
            while (instance == null && list.Count > 0)
            {
                instance = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
            }

            if (instance != null)
            {
                PopCache(instance, position, rotation);
            }
            else
            {
                instance = Object.Instantiate(source, position, rotation);
            }
            gameObjectUsing[instance] = source;
            return instance;
        }
    }
}
