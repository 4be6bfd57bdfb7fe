using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The stand-in player is single-threaded, as Unity's main thread is.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalledex.Tests
{
    public class RecordingModule : IModule
    {
        public static readonly List<string> Calls = new List<string>();

        public void Initialize(Engine context)
        {
            Calls.Add("Initialize " + GetType().Name);
        }

        public void Final(Engine context)
        {
            Calls.Add("Final " + GetType().Name);
        }
    }

    public class LaterModule : RecordingModule
    {
    }

    public static class Hooks
    {
        public static readonly HashSet<Type> Seen = new HashSet<Type>();

        [ReflectionEntry]
        static void OnExportedType(Type type)
        {
            Seen.Add(type);
        }
    }

    /// <summary>
    /// Plays the host: each test starts from an empty scene and an engine started afresh, by a
    /// Behaviour, from the config it is given.
    /// </summary>
    static class Harness
    {
        public const string ModuleConfig = "{\"Module\": [{\"Class\": \"Jalledex.Tests.RecordingModule\", \"DLL\": \"Jalledex.Tests\"}]}";
        public static readonly string Streaming = Path.Combine(Path.GetTempPath(), "jalledex-tests-" + Environment.ProcessId);
        public static readonly List<KeyValuePair<LogType, string>> Logs = new List<KeyValuePair<LogType, string>>();

        static Harness()
        {
            Directory.CreateDirectory(Streaming);
            StandIn.StreamingAssetsPath = Streaming;
            StandIn.IsPlaying = true;
            Application.logMessageReceived += (condition, stackTrace, type) => Logs.Add(new KeyValuePair<LogType, string>(type, condition));
        }

        public static void Restart(string config = ModuleConfig)
        {
            StandIn.Clear();
            StandIn.IsEditor = false;
            Write("Engine.cfg", config);
            Logs.Clear();
            RecordingModule.Calls.Clear();
            // A new process has read no config, and its EngineBehaviour has not started yet.
            Engine.Configs = null;
            typeof(EngineBehaviour).GetField("isStartUp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            new GameObject("Main").AddComponent<Behaviour>();
        }

        public static void Write(string name, string text)
        {
            string path = Path.Combine(Streaming, name);
            if (text == null)
                File.Delete(path);
            else
                File.WriteAllText(path, text);
        }

        /// <summary>
        /// Runs frames until done; each frame also waits a millisecond of real time for work
        /// on other threads.
        /// </summary>
        public static bool RunUntil(Func<bool> done, int frames = 5000)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                StandIn.Frame();
                System.Threading.Thread.Sleep(1);
            }
            return done();
        }

        public static bool Logged(LogType type, string text)
        {
            return Logs.Exists(l => l.Key == type && l.Value.Contains(text));
        }
    }
}
