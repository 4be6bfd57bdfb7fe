using UnityEngine;

namespace Jalledex
{
    /// <summary>
    /// One panel opened through UIPanelManager: its prefab path and, once shown, its GameObject
    /// and behaviour.
    /// </summary>
    public class UIPanelItem
    {
        public string path;
        public GameObject gameObject;
        public IUIBehaviour behaviour;
        internal LoadOperation operation;
    }
}
