using System.Collections;

namespace Jalledex
{
    /// <summary>
    /// An asynchronous load that a coroutine waits on: it keeps waiting while Update asks for more
    /// frames or the load is not done.
    /// </summary>
    public abstract class LoadOperation : IEnumerator
    {
        protected object asset_;

        public LoadOperation(string assetBundleName, string assetName)
        {
            AssetBundleName = assetBundleName;
        }

        public string AssetBundleName { get; private set; }

        public virtual object Asset
        {
            get { return asset_; }
        }

        public virtual float progress
        {
            get { return 0f; }
        }

        public object Current
        {
            get { return null; }
        }

        /// <summary>
        /// True while the operation still needs frames.
        /// </summary>
        public virtual bool Update()
        {
            return false;
        }

        protected abstract bool IsDone();

        public bool MoveNext()
        {
            return Update() || !IsDone();
        }

        public void Reset()
        {
        }
    }
}
