using UnityEngine.SceneManagement;

namespace Jalledex
{
    /// <summary>
    /// A player's level load: the scene comes through SceneManager and finishes as the editor's
    /// load does.
    /// </summary>
    public class LoadLevelOperation : EditorLoadLevelOperation
    {
        public LoadLevelOperation(string assetBundleName, string levelName, bool isAdditive)
            : base(assetBundleName, levelName, isAdditive, path => SceneManager.LoadSceneAsync(path, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single))
        {
        }
    }
}
