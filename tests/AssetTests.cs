/*
 * Tests AssetManager's resource, editor and bundle loaders, its level loading, the LoadQueue task
 * runner, music playback, localization and raw reads from the streaming-assets folder. Every test
 * starts with a fresh engine from Harness.Restart and registers its assets in StandIn's tables
 * before asking for them. Load runs an operation inside the Await coroutine, which raises a flag
 * once the operation has finished, and steps frames until that flag is set. Assertions check both
 * the assets returned and the warnings and errors collected in Harness.Logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Jalledex.Tests
{
    public class AssetTests
    {
        /// <summary>
        /// The constructor sets this field, and the bundle test sets it again after its own
        /// restart.
        /// </summary>
        GameObject prefab;
        /// <summary>
        /// Step, Plain and the queue test's scene builder all write to this list, so tests can
        /// assert the order in which tasks ran.
        /// </summary>
        readonly List<string> log = new List<string>();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test begins with an engine restarted
        /// from the default module config and a new prefab named "icon".
        /// </summary>
        public AssetTests()
        {
            Harness.Restart();
            prefab = StandIn.Prefab("icon");
        }

        /// <summary>
        /// The coroutine runner waits on the yielded operation, so done is called only after the
        /// operation has completed.
        /// </summary>
        static IEnumerator Await(IEnumerator operation, Action done)
        {
            yield return operation;
            done();
        }

        /// <summary>
        /// The test fails if the operation has not finished within 100 frames. The same operation
        /// is returned so callers can read its Asset.
        /// </summary>
        static LoadOperation Load(LoadOperation operation)
        {
            bool done = false;
            Engine.Instance.StartCoroutine(Await(operation, () => done = true));
            Assert.True(Harness.RunUntil(() => done, 100));
            return operation;
        }

        [Fact]
        public void ResourcesLoaderFindsAssetsByPathWithoutExtension()
        {
            // The asset is registered without an extension, but requests below use
            // "ui/icon.prefab", so the resource loader drops the extension before looking the
            // asset up.
            StandIn.ResourceAssets["ui/icon"] = prefab;
            Assert.Same(prefab, Load(AssetManager.LoadResourceAsync("ui/icon.prefab", typeof(GameObject))).Asset);
            // The same path asked for with the wrong type gives a null asset and a warning that
            // names the requested path.
            Assert.Null(Load(AssetManager.LoadResourceAsync("ui/icon.prefab", typeof(AudioClip))).Asset);
            Assert.True(Harness.Logged(LogType.Warning, "ResourceLoadOperation failed:ui/icon.prefab"));
            // A resource load leaves nothing that TryGetLoadedAsset can return.
            Assert.Null(AssetManager.TryGetLoadedAsset("ui/icon.prefab", typeof(GameObject)));
        }

        [Fact]
        public void EditorLoaderReadsTheProjectUnderAssetsRes()
        {
            // IsEditor must be set before InitLoader so that the editor loader is the one chosen.
            StandIn.IsEditor = true;
            AssetManager.InitLoader();
            // The editor loader looks under "Assets/Res/" plus the requested path, and it keeps
            // the extension.
            StandIn.ProjectAssets["Assets/Res/ui/icon.prefab"] = prefab;
            Assert.Same(prefab, Load(AssetManager.LoadResourceAsync("ui/icon.prefab", typeof(GameObject))).Asset);
            Assert.Null(Load(AssetManager.LoadResourceAsync("ui/none.prefab", typeof(GameObject))).Asset);
        }

        [Fact]
        public void BundleLoaderLoadsEachBundleOnceAndMatchesItsSingleAsset()
        {
            // A config with "AssetBundle" set to true selects the bundle loader. Restart clears
            // StandIn, so the prefab is created again afterwards.
            Harness.Restart("{\"Module\": [], \"AssetBundle\": true}");
            prefab = StandIn.Prefab("hero");
            // The bundle file sits in the streaming folder under the requested path and holds one
            // asset, named with the lower-case "assets/res/" prefix.
            StandIn.BundleFiles[Path.Combine(Harness.Streaming, "ui/hero.prefab")] = new Dictionary<string, UnityEngine.Object> { { "assets/res/ui/hero.prefab", prefab } };
            Assert.Null(AssetManager.TryGetLoadedAsset("ui/hero.prefab", typeof(GameObject)));
            Assert.Same(prefab, Load(AssetManager.LoadResourceAsync("ui/hero.prefab", typeof(GameObject))).Asset);
            // A second load of the same bundle must return the cached asset without logging
            // "already loaded".
            Assert.Same(prefab, Load(AssetManager.LoadResourceAsync("ui/hero.prefab", typeof(GameObject))).Asset);
            Assert.Same(prefab, AssetManager.TryGetLoadedAsset("ui/hero.prefab", typeof(GameObject)));
            Assert.False(Harness.Logged(LogType.Error, "already loaded"));
            // Asking for an array type returns every asset in the bundle as an Object array, here
            // the single prefab.
            Assert.Equal(new[] { prefab }, (UnityEngine.Object[])Load(AssetManager.LoadResourceAsync("ui/hero.prefab", typeof(GameObject[]))).Asset);

            Assert.Null(Load(AssetManager.LoadResourceAsync("ui/none.prefab", typeof(GameObject))).Asset);
            Assert.True(Harness.Logged(LogType.Warning, "AssetBundleLoadOperation failed:ui/none.prefab"));

            // After Final, the loaded bundle no longer answers TryGetLoadedAsset.
            AssetManager.Final();
            Assert.Null(AssetManager.TryGetLoadedAsset("ui/hero.prefab", typeof(GameObject)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LevelsLoadSingleOrAdditiveAndAnnounceIt(bool editor)
        {
            // The theory runs the same level checks under the built loader and under the editor
            // loader.
            StandIn.IsEditor = editor;
            AssetManager.InitLoader();
            // Scene builders are keyed by full project path, because requests such as
            // "Scenes/town.unity" are resolved under "Assets/Res/".
            StandIn.Scenes["Assets/Res/Scenes/town.unity"] = () => new GameObject("town hall");
            StandIn.Scenes["Assets/Res/Scenes/cave.unity"] = () => new GameObject("cave bat");
            GameObject before = new GameObject("left behind");
            int loaded = 0;
            AssetManager.OnLevelLoaded = () => loaded++;

            // Passing false loads the scene in single mode. The active scene's name is the file
            // name without ".unity".
            Load(AssetManager.LoadLevelAsync("Scenes/town.unity", false));
            Assert.Equal("town", SceneManager.GetActiveScene().name);
            Assert.True(before == null);
            Assert.True(loaded > 0);
            // The engine is still started after the old scene is replaced.
            Assert.True(Engine.Instance.IsStartUp);

            // Passing true loads the scene additively. Cave becomes the active scene while town
            // stays loaded.
            Load(AssetManager.LoadLevelAsync("Scenes/cave.unity", true));
            Assert.Equal("Assets/Res/Scenes/cave.unity", SceneManager.GetActiveScene().path);
            Assert.True(SceneManager.GetSceneByPath("Assets/Res/Scenes/town.unity").isLoaded);
            // OnLevelLoaded is static, so it is cleared here to keep the counter from running in
            // later tests.
            AssetManager.OnLevelLoaded = null;
        }

        /// <summary>
        /// The queue reaches this iterator both by name through AddMethod and through AddFunc. It
        /// logs the name, waits one frame, then logs the name with " done".
        /// </summary>
        public IEnumerator Step(string name)
        {
            log.Add(name);
            yield return null;
            log.Add(name + " done");
        }

        /// <summary>
        /// A plain method, not an iterator, reached by name through AddMethod.
        /// </summary>
        public void Plain()
        {
            log.Add("plain");
        }

        /// <summary>
        /// Waits 0.1 seconds of game time before setting the flag that the queue test checks.
        /// </summary>
        public static IEnumerator StaticStep()
        {
            yield return new WaitForSeconds(0.1f);
            staticRan = true;
        }

        static bool staticRan;

        [Fact]
        public void LoadQueueRunsEveryKindOfTaskInOrder()
        {
            StandIn.ResourceAssets["ui/icon"] = prefab;
            StandIn.Scenes["Assets/Res/Scenes/town.unity"] = () => log.Add("town built");
            staticRan = false;
            object asset = null;
            bool complete = false;
            LoadQueue queue = new LoadQueue();
            queue.AddMethod(1, this, "Step", "first");
            queue.AddMethod(1, this, "Plain");
            queue.AddStaticMethod(1, typeof(AssetTests), "StaticStep");
            queue.AddFunc(() => Step("func"));
            queue.AddOnceFunc(1, () => log.Add("once"));
            queue.AddTask(2, new ResourceLoadTask { path = "ui/icon.prefab", type = typeof(GameObject) }).OnLoaded = t => asset = ((ResourceLoadTask)t).asset;
            queue.AddScene(1, "Scenes/town.unity", false);
            queue.Start(null, () => complete = true);

            // Every task starts at once (an iterator's body waits for its first step, the scene
            // loads on the next frame); the first is current and counts its whole weight.
            Assert.Equal(new[] { "plain", "once", "first" }, log);
            // The weights add up to 1+1+1+1+1+2+1 = 8, which means the AddFunc task counts as 1,
            // so the current first task alone gives 1/8.
            Assert.Equal(1f / 8, queue.progress);
            Assert.True(Harness.RunUntil(() => complete));
            // The scene's builder ran before Step("first") resumed, and Step("func") logged only
            // after "first done".
            Assert.Equal(new[] { "plain", "once", "first", "town built", "first done", "func", "func done" }, log);
            Assert.True(staticRan);
            Assert.Same(prefab, asset);
            Assert.Equal(1f, queue.progress);

            // Run again, it counts only its own task.
            complete = false;
            // A finished queue takes new tasks. Before Start, progress still reads 1.
            queue.AddFunc(() => Step("again"));
            Assert.Equal(1f, queue.progress);
            queue.Start(null, () => complete = true);
            Assert.True(Harness.RunUntil(() => complete));
            // The single new task is the whole total, so progress returns to 1 when it ends.
            Assert.Equal(1f, queue.progress);
        }

        [Fact]
        public void LoadQueueCompletesWhenTasksThrowAndWhenEmpty()
        {
            bool complete = false;
            LoadQueue queue = new LoadQueue();
            // This task throws as soon as it starts. The queue logs an error containing "0, 3"
            // instead of stopping.
            queue.AddOnceFunc(1, () => { throw new InvalidOperationException("exec"); });
            // An exception thrown from OnLoaded is logged as an exception, and the queue still
            // completes.
            queue.AddFunc(() => Step("after")).OnLoaded = t => { throw new InvalidOperationException("loaded"); };
            queue.AddFunc(() => Step("never"));
            queue.Start(null, () => complete = true);
            Assert.True(Harness.RunUntil(() => complete));
            Assert.True(Harness.Logged(LogType.Error, "start task failed! 0, 3"));
            Assert.True(Harness.Logged(LogType.Exception, "loaded"));
            Assert.DoesNotContain("never done", log);
            // The queue removes its tasks once it finishes, even after failures.
            Assert.Empty(queue.Tasks);

            complete = false;
            // An empty queue calls its completion callback inside Start, without waiting for a
            // frame.
            new LoadQueue().Start(null, () => complete = true);
            Assert.True(complete);
        }

        [Fact]
        public void PlayMusicByPathLoadsTheClip()
        {
            AudioClip clip = AudioClip.Create("theme", 1000, 1, 100, false);
            // The clip is registered without an extension, while PlayMusic is given
            // "music/theme.ogg".
            StandIn.ResourceAssets["music/theme"] = clip;
            SoundManager.Instance.PlayMusic("music/theme.ogg", true);
            // The clip loads asynchronously, so frames are stepped until the music source reports
            // that it is playing.
            Assert.True(Harness.RunUntil(() => SoundManager.Instance.Music.isPlaying, 100));
            Assert.Same(clip, SoundManager.Instance.Music.clip);
        }

        [Fact]
        public void LocalizationGivesTheSelectedLanguageOrTheKey()
        {
            // The header row starts with KEY and then names the language columns. Quoted fields
            // keep their commas, and a doubled quote becomes one quote mark.
            Harness.Write(Engine.LocalizationPath, "KEY,english,simplified-chinese\r\nhello,Hello,你好\r\nlist,\"a, b\",\"甲, \"\"乙\"\"\"\r\n");
            Assert.Equal("你好", Engine.Instance.Localization.Get("hello"));
            Assert.Equal("甲, \"乙\"", Engine.Instance.Localization.Get("list"));
            // A key that is not in the table returns the key itself.
            Assert.Equal("unknown", Engine.Instance.Localization.Get("unknown"));

            Localization missing = new Localization();
            // LoadBytes returns null for a missing file. LoadCSV logs "no CSV to load", and
            // selecting a language it never loaded logs an error, so Get falls back to the key.
            missing.LoadCSV(AssetManager.LoadBytes("missing.csv"));
            missing.SelectLanguage("simplified-chinese");
            Assert.Equal("hello", missing.Get("hello"));
            Assert.True(Harness.Logged(LogType.Error, "Localization: no CSV to load"));
            Assert.True(Harness.Logged(LogType.Error, "Localization: no language simplified-chinese"));
        }

        [Fact]
        public void StreamingAssetFilesReadAsBytesOrText()
        {
            // "zwölf" has five characters, but "ö" takes two bytes in UTF-8, so the file is six
            // bytes long.
            Harness.Write("note.txt", "zwölf");
            Assert.Equal("zwölf", AssetManager.LoadAsString("note.txt"));
            Assert.Equal(6, AssetManager.LoadBytes("note.txt").Length);
            // Missing files give null from both readers rather than throwing.
            Assert.Null(AssetManager.LoadAsString("none.txt"));
            Assert.Null(AssetManager.LoadBytes("none.txt"));
        }
    }
}
