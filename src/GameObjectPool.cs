/*
 * Pools GameObjects by parking idle instances under one inactive root, which takes them out of the
 * active scene without destroying them. Returning an instance reparents it to the root; taking one
 * out sets its pose, detaches it and activates it. When the pool can't take an instance, OnDestroy
 * destroys it for real, immediately or at the end of the frame.
 */
namespace Jalledex
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    public class GameObjectPool : BasePool<GameObjectPool, GameObject>
    {
        public GameObjectPool() : base()
        {
            // Building the singleton empties this type's static caches and creates the root, so a
            // root exists from the start.
            ClearCache();
        }

        /// <summary>
        /// Root for idle instances; because it is inactive, every child is inactive in the
        /// hierarchy.
        /// </summary>
        static Transform transformPool = null;

        protected override void OnDestroy(GameObject instance, bool immediate)
        {
            if (immediate)
            {
                Object.DestroyImmediate(instance);
            }
            else
            {
                Object.Destroy(instance);
            }
        }

        public static void AddObjectToPool(GameObject source, GameObject instance)
        {
            Instance.InternalAddObjectToPool(source, instance);
        }

        protected override void InternalAddObjectToPool(GameObject source, GameObject instance)
        {
            base.InternalAddObjectToPool(source, instance);
            if (source == null || instance == null) return;
            // The local transform is kept relative to the root; world position does not matter
            // while parked.
            instance.transform.SetParent(transformPool, false);
        }

        protected override GameObject InternalInstantiate(GameObject source)
        {
            // The copy starts at the source's own world position and rotation.
            return Instantiate(source, source.transform.position, source.transform.rotation);
        }

        protected override System.Collections.IEnumerator WaitDestroyObject(GameObject instance, float time)
        {
            yield return new WaitForSeconds(time);
            // An instance already parked under the root by the time the wait ends is left alone.
            if (instance != null && instance.transform.parent != transformPool)
            {
                InternalDestroyObject(instance);
            }
        }

        protected override bool Destroy(GameObject instance)
        {
            // With no root, or a destroyed one, nothing is pooled and the caller destroys the
            // instance.
            if (transformPool == null || transformPool.gameObject == null)
            {
                return false;
            }

            Transform parent = instance.transform.parent;

            // This also catches instances already parked under the inactive root, so they are
            // destroyed instead of being added to a list twice.
            if (parent != null && !parent.gameObject.activeInHierarchy)
            {
                return false;
            }
            return base.Destroy(instance);
        }

        public override void ClearCache()
        {
            base.ClearCache();
            // The old root goes too, with the idle instances the cleared cache no longer holds.
            if (transformPool != null)
            {
                // Destroy runs at the end of the frame, so the old root and the new one exist
                // together until then.
                Object.Destroy(transformPool.gameObject);
            }
            var poolObject = new GameObject("Game Object Pool");
            // The root is made inactive before any instance is parked under it.
            poolObject.SetActive(false);
            transformPool = poolObject.transform;
        }


        protected override void PopCache(GameObject instance, Vector3 position, Quaternion rotation)
        {
            instance.transform.position = position;
            instance.transform.rotation = rotation;
            // Detaching with world position kept holds the pose just set.
            instance.transform.SetParent(null, true);
            if (!instance.activeSelf)
            {
                // Activating only when inactive avoids a needless SetActive call.
                instance.SetActive(true);
            }
        }

        protected override void PushCache(GameObject instance)
        {
            instance.transform.SetParent(transformPool, false);
        }
    }
}
