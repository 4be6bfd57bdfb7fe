/*
 * Generic pool singleton that keeps idle instances in a list per source object. Destroy hands an
 * instance recorded in gameObjectUsing back to its source's list and calls PushCache; any other
 * instance falls through to OnDestroy, where subclasses really destroy it. Delayed destroys wait
 * in a coroutine run by the Engine singleton. The dictionaries are static, so each closed BasePool
 * type has one set shared by its single instance, and ClearCache empties them for that type only.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalledex
{
	public abstract partial class BasePool<S,T> : Singleton<S>
        where S : BasePool<S,T>, new()
        where T : Object
	{
        /// <summary>
        /// Idle instances per source; PushCache is called as an instance joins its list.
        /// </summary>
        protected static Dictionary<T, List<T>> gameObjectCache = new Dictionary<T, List<T>>();

        /// <summary>
        /// Maps each instance currently lent out to the source it came from, so Destroy can find
        /// the right idle list.
        /// </summary>
        protected static Dictionary<T, T> gameObjectUsing = new Dictionary<T, T>();

		public static void AddObjectToPool(T source, T instance)
		{
            Instance.InternalAddObjectToPool(source, instance);
		}
		
        public static T Instantiate(T source, Vector3 position, Quaternion rotation)
        {
            return Instance.InternalInstantiate(source, position, rotation);
        }

		public static T Instantiate(T source)
		{
            return Instance.InternalInstantiate(source);
		}
		
        public static void DestroyObject(T instance, float time)
		{
            Instance.InternalDestroyObject(instance, time);
		}
		
		public static void DestroyObject(T instance)
		{
            Instance.InternalDestroyObject(instance);
		}
		
		public static void DestroyImmediate(T instance)
		{
			Instance.InternalDestroyImmediate(instance);
		}
		
        protected virtual void InternalAddObjectToPool(T source, T instance)
        {
            // Null sources or instances are ignored rather than cached.
            if (source == null || instance == null) return;
			List<T> list;

			gameObjectCache.TryGetValue(source, out list);

            if (list == null)
            {
                list = new List<T>();
                gameObjectCache.Add(source, list);
            }
            list.Add(instance);
        }

        protected virtual T InternalInstantiate(T source)
		{
            return Instantiate(source, Vector3.zero, Quaternion.identity);
		}

        protected virtual void InternalDestroyObject(T instance, float time)
		{
			// A time of zero or less destroys at once; e.g. 2.5 waits 2.5 seconds on the Engine
			// coroutine first.
			if(time > 0) Singleton<Engine>.Instance.StartCoroutine(WaitDestroyObject(instance, time));
			else InternalDestroyObject(instance);
		}
		
        protected virtual System.Collections.IEnumerator WaitDestroyObject(T instance, float time)
		{
			yield return new WaitForSeconds(time);
			// Unity's overloaded == makes an instance destroyed during the wait compare to null,
			// so it is not handled twice.
			if(instance != null)
			{
                InternalDestroyObject(instance);
			}
		}
		
        protected virtual void InternalDestroyObject(T instance)
		{
			// A false result means the pool did not keep the instance, so the subclass gets the
			// chance to destroy it.
			if(!Destroy(instance)) OnDestroy(instance, false);
		}
		
        protected virtual void InternalDestroyImmediate(T instance)
		{
			if(!Destroy(instance)) OnDestroy(instance, true);
		}
		
        protected virtual void OnDestroy(T instance, bool immediate)
		{

		}
		
		protected virtual bool Destroy(T instance)
		{
			T source;

            // Only instances recorded as lent out can return to the pool, and only if their source
            // still has a list.
            if (gameObjectUsing.TryGetValue(instance, out source))
            {

                gameObjectUsing.Remove(instance);
                List<T> list;

                if (gameObjectCache.TryGetValue(source, out list))
                {
                    list.Add(instance);
                    PushCache(instance);

                    return true;
                }
            }

            // An instance that is already sitting idle in a list is being destroyed again: it is
            // taken out of the list and false is returned, so OnDestroy disposes of it instead.
            foreach (var item in gameObjectCache)
            {
                List<T> arrayList = item.Value;

                for (int i = 0; i < arrayList.Count; i++)
                {
                    var itemInstance = arrayList[i];
                    // Casting to object compares references, bypassing Unity's == so a destroyed
                    // entry still matches itself.
                    if ((object)itemInstance == (object)instance)
                    {
                        arrayList.RemoveAt(i);
                        Debugger.Error("Destroy the cache object {0}, May be destroy this object twice.", instance);
                        return false;
                    }
                }
            }
          

            return false;
		}

        /// <summary>
        /// Instances still lent out are forgotten too, so destroying them later no longer returns
        /// them to the pool.
        /// </summary>
        public virtual void ClearCache()
		{
            gameObjectCache.Clear();
            gameObjectUsing.Clear();
		}

        /// <summary>
        /// Hook for placing and waking an instance as it leaves the pool; empty here.
        /// </summary>
        protected virtual void PopCache(T instance, Vector3 position, Quaternion rotation)
        {
        }


        /// <summary>
        /// Hook for parking an instance as it enters the pool; empty here.
        /// </summary>
        protected virtual void PushCache(T instance)
        {
        }

	}
}
