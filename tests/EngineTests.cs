/*
 * Tests how the engine starts up and shuts down through Harness.Restart, which writes Engine.cfg
 * and adds a Behaviour to a new GameObject. Starting reads that config and creates the listed
 * modules. The tests cover module order at start and reversed order at shutdown, the logging when
 * the config or a module is missing, the typed config getters and their defaults, screen
 * resolution, and the Statistics fps display that the "Test" flag turns on.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

namespace Jalledex.Tests
{
    public class EngineTests
    {
        [Fact]
        public void BehaviourStartsEngineWithConfiguredModulesAndDestroyingHostFinalizesThem()
        {
            bool inited = false;
            // The callback is set before Restart because the engine starts up inside it, and it is
            // cleared afterwards so later restarts do not call it.
            Engine.Instance.OnEngineInited = () => inited = true;
            // Replacing the closing "}]" adds LaterModule as a second entry in the module array.
            Harness.Restart(Harness.ModuleConfig.Replace("}]", "}, {\"Class\": \"Jalledex.Tests.LaterModule\", \"DLL\": \"Jalledex.Tests\"}]"));
            Engine.Instance.OnEngineInited = null;

            Assert.True(Engine.Instance.IsStartUp);
            Assert.True(inited);
            Assert.Equal(new[] { "Initialize RecordingModule", "Initialize LaterModule" }, RecordingModule.Calls);
            // Hooks' ReflectionEntry method was called with the RecordingModule type.
            Assert.Contains(typeof(RecordingModule), Hooks.Seen);
            Assert.NotNull(Engine.Instance.GameObject.GetComponent<TimerManager>());

            // Destroying the host object and stepping one frame shuts the engine down. Modules are
            // finalized in the reverse of their start order, at entries 2 and 3 after the two
            // Initialize entries.
            UnityEngine.Object.Destroy(Engine.Instance.GameObject);
            StandIn.Frame();
            Assert.False(Engine.Instance.IsStartUp);
            Assert.Equal(new[] { "Final LaterModule", "Final RecordingModule" }, RecordingModule.Calls.GetRange(2, 2));
        }

        [Fact]
        public void MissingConfigFailsStartupAndUnknownModuleIsSkipped()
        {
            // A null config deletes Engine.cfg. The failure is logged and is also written to the
            // log file under persistentDataPath.
            Harness.Restart(null);
            Assert.True(Harness.Logged(LogType.Error, "Load config failed"));
            Assert.False(Engine.Instance.IsStartUp);
            Assert.Contains("Load config failed", File.ReadAllText(Path.Combine(Application.persistentDataPath, Debugger.LogFileName)));

            // An unknown class is reported as "Class,DLL". An entry with no DLL is reported by its
            // index. The engine still starts.
            Harness.Restart("{\"Module\": [{\"Class\": \"Nope.Missing\", \"DLL\": \"Jalledex.Tests\"}, {\"Class\": \"Nope\"}]}");
            Assert.True(Engine.Instance.IsStartUp);
            Assert.True(Harness.Logged(LogType.Warning, "Load module Nope.Missing,Jalledex.Tests failed"));
            Assert.True(Harness.Logged(LogType.Warning, "Load module index:1 failed"));
        }

        [Fact]
        public void ConfigValuesFallBackToDefaults()
        {
            // "Flag" is the string "TRUE" yet reads as true. "Name" holds "demo", which is not a
            // boolean, so GetBool returns false even with true as the default.
            Harness.Restart("{\"Module\": [], \"Name\": \"demo\", \"Count\": 7, \"Rate\": 0.5, \"Flag\": \"TRUE\", \"List\": [1]}");
            Assert.Equal("demo", Engine.GetString("Name"));
            Assert.Equal("fallback", Engine.GetString("Missing", "fallback"));
            // A null default for a missing key comes back as an empty string.
            Assert.Equal("", Engine.GetString("Missing", null));
            Assert.Equal(7, Engine.GetInt("Count"));
            Assert.Equal(3, Engine.GetInt("Missing", 3));
            Assert.Equal(0.5f, Engine.GetFloat("Rate"));
            Assert.True(Engine.GetBool("Flag"));
            Assert.True(Engine.GetBool("Missing", true));
            Assert.False(Engine.GetBool("Name", true));
            Assert.Single((ArrayList)Engine.GetObject("List"));
            // GetInt parses the value, so a non-numeric string throws FormatException.
            Assert.Throws<FormatException>(() => Engine.GetInt("Name"));

            Engine.SetObject("Count", 9);
            Assert.Equal(9, Engine.GetInt("Count"));
        }

        [Fact]
        public void SetResolutionSetsTheScreen()
        {
            Harness.Restart();
            Engine.Instance.SetResolution(800, 600, false);
            Assert.Equal(800, Screen.width);
            Assert.Equal(600, Screen.height);
            Assert.False(Screen.fullScreen);
        }

        [Fact]
        public void StatisticsDrawsFpsWhenConfigTestIsTrue()
        {
            Harness.Restart("{\"Module\": [], \"Test\": true}");
            // 40 frames of 0.02 seconds each give 1 / 0.02 = 50 fps.
            StandIn.Frames(40, 0.02f);
            Assert.Contains("50.00 fps", StandIn.Labels);
            // With timeScale at 0 the display reads 0.00 fps, so the rate is measured from scaled
            // time.
            Time.timeScale = 0;
            StandIn.Frames(40, 0.02f);
            Time.timeScale = 1;
            Assert.Contains("0.00 fps", StandIn.Labels);

            // The default config has no "Test" key, so no Statistics component is added and
            // nothing is drawn.
            Harness.Restart();
            StandIn.Frames(2);
            Assert.Null(Engine.Instance.GameObject.GetComponent<Statistics>());
            Assert.Empty(StandIn.Labels);
        }
    }
}
