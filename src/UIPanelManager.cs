/*
 * Opens UI panels in two steps: Open starts an asynchronous prefab load and queues the item, and
 * Update, called each frame, shows every item whose load has ended. Showing instantiates the
 * prefab under the root that Initialize creates and keeps across scene loads, binds click handlers
 * to children, pauses the current top panel, pushes the new one and runs its OnOpened coroutine on
 * the engine. Close takes an item out of whichever list holds it and resumes the panel below only
 * when the top one closed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalledex
{
    /// <summary>
    /// Opens panel prefabs under one UI root and keeps them as a stack: the top panel is the
    /// active one, the ones below it are paused.
    /// </summary>
    public class UIPanelManager : Singleton<UIPanelManager>
    {
        Transform root;
        List<UIPanelItem> loading = new List<UIPanelItem>();
        List<UIPanelItem> panels = new List<UIPanelItem>();

        public void Initialize()
        {
            GameObject go = new GameObject("UIRoot");
            Object.DontDestroyOnLoad(go);
            root = go.transform;
        }

        /// <summary>
        /// Starts loading the panel prefab; Update shows it once the load has finished.
        /// </summary>
        public UIPanelItem Open(string path)
        {
            UIPanelItem item = new UIPanelItem();
            item.path = path;
            item.operation = AssetManager.LoadResourceAsync(path, typeof(GameObject));
            loading.Add(item);
            return item;
        }

        /// <summary>
        /// Called by Engine every frame.
        /// </summary>
        public void Update()
        {
            // Loops over a copy because finished items are removed from loading inside the loop;
            // MoveNext returning false means the operation needs no more frames.
            foreach (UIPanelItem item in loading.ToArray())
            {
                if (item.operation.MoveNext())
                {
                    continue;
                }
                loading.Remove(item);
                Show(item);
            }
        }

        void Show(UIPanelItem item)
        {
            // A failed load leaves Asset null, so the item leaves loading without being pushed,
            // and a later Close finds it in neither list and returns.
            GameObject prefab = item.operation.Asset as GameObject;
            if (prefab == null)
            {
                Debugger.Error("Open panel {0} failed: no prefab", item.path);
                return;
            }
            GameObject go = Object.Instantiate(prefab);
            go.transform.SetParent(root, false);
            // GetComponent with an interface type finds a component implementing it on the panel's
            // root object only, not on its children.
            IUIBehaviour behaviour = go.GetComponent<IUIBehaviour>();
            if (behaviour == null)
            {
                Debugger.Error("Open panel {0} failed: no IUIBehaviour", item.path);
                Object.Destroy(go);
                return;
            }
            item.gameObject = go;
            item.behaviour = behaviour;
            behaviour.item = item;

            // Each key is resolved to a child through SearchChildTransform; a missing child only
            // warns and the remaining handlers are still bound, each replacing any onClick the
            // child had.
            Dictionary<string, EventTrigger.PointerHandler> handlers = behaviour.GetClickedHandlers();
            if (handlers != null)
            {
                foreach (KeyValuePair<string, EventTrigger.PointerHandler> handler in handlers)
                {
                    Transform child = SearchChildTransform.SearchInChildren(go.transform, SearchChildTransform.CreateSearchChildTransfomDelegate(handler.Key));
                    if (child == null)
                    {
                        Debugger.Warning("Panel {0} has no child {1} to click", item.path, handler.Key);
                        continue;
                    }
                    EventTrigger.Get(child.gameObject).onClick = handler.Value;
                }
            }

            // The covered panel is paused before the new one is pushed, so only the panel directly
            // below receives OnPaused.
            if (panels.Count > 0)
            {
                panels[panels.Count - 1].behaviour.OnPaused();
            }
            panels.Add(item);
            Engine.Instance.StartCoroutine(behaviour.OnOpened());
        }

        /// <summary>
        /// Closing the top panel resumes the one below it. A panel still loading is dropped.
        /// </summary>
        public void Close(UIPanelItem item)
        {
            // An item still loading is removed here and so never shown, since Update shows only
            // items in loading; an item never shown or already closed is left alone.
            if (loading.Remove(item) || !panels.Contains(item))
            {
                return;
            }
            // Checked before removal, because afterwards the last element is the panel below;
            // closing a panel under the top resumes nothing.
            bool wasTop = panels[panels.Count - 1] == item;
            panels.Remove(item);
            item.behaviour.OnClosed();
            Object.Destroy(item.gameObject);
            if (wasTop && panels.Count > 0)
            {
                panels[panels.Count - 1].behaviour.OnResumed();
            }
        }

        public void SetActive(UIPanelItem item, bool isActive)
        {
            // The item must already be shown, because gameObject and behaviour are set only in
            // Show.
            item.gameObject.SetActive(isActive);
            item.behaviour.OnActive(isActive);
        }
    }
}
