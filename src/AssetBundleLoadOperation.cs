namespace Jalledex
{
    /// <summary>
    /// Waits on a bundle's LoadAssetProcess. A missing bundle or asset finishes with a null asset
    /// and a warning.
    /// </summary>
    public class AssetBundleLoadOperation : LoadOperation
    {
        private LoadAssetProcess process;

        internal AssetBundleLoadOperation(string assetBundleName, LoadAssetProcess process) : base(assetBundleName, null)
        {
            this.process = process;
        }

        protected override bool IsDone()
        {
            object obj = null;
            // A finished process that found nothing keeps failing TryGetLoadedObject, so it counts
            // as done here.
            bool done = process == null || process.TryGetLoadedObject(out obj) || (process.IsDone && process.LoadedAsset == null);
            if (done)
            {
                asset_ = obj;
                if (obj == null)
                {
                    Debugger.Warning("AssetBundleLoadOperation failed:{0}", AssetBundleName);
                }
            }
            return done;
        }
    }
}
