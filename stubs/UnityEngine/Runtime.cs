// Stand-in for Unity's runtime services (not Unity): time, application, logging, screen and system
// information, as far as Jalledex calls them.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float timeScale { get; set; } = 1f;

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static void Advance(float delta)
		{
			frameCount++;
			unscaledDeltaTime = delta;
			deltaTime = delta * timeScale;
			time += deltaTime;
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static bool isPlaying { get; internal set; }
		public static bool isEditor { get; internal set; }
		/// <summary>
		/// Always false here, where Unity reports true on phones and tablets.
		/// </summary>
		public static bool isMobilePlatform { get { return false; } }
		public static bool runInBackground { get; set; }
		public static string streamingAssetsPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		/// <summary>
		/// A fixed folder under the system temp path, not a per-product folder as in Unity.
		/// </summary>
		public static string persistentDataPath { get; } = Path.Combine(Path.GetTempPath(), "Jalledex", "persistent");

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			Console.WriteLine("[" + type + "] " + condition);
			if (logMessageReceived != null)
				logMessageReceived(condition, stackTrace, type);
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message)
		{
			Application.Log(Convert.ToString(message), Environment.StackTrace, LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Application.Log(Convert.ToString(message), Environment.StackTrace, LogType.Warning);
		}

		public static void LogError(object message)
		{
			Application.Log(Convert.ToString(message), Environment.StackTrace, LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
		}
	}

	public struct Resolution
	{
		public int width;
		public int height;
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1920 by 1080, where Unity reports the monitor's current mode.
		/// </summary>
		public static Resolution currentResolution
		{
			get { return new Resolution { width = 1920, height = 1080 }; }
		}

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		/// <summary>
		/// Takes effect at once, while Unity switches resolution only after the current frame.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>Only named by an alias in HttpDownloader; nothing calls it.</summary>
	public static class Random
	{
	}

	/// <summary>Read from this machine; it has no graphics device.</summary>
	public static class SystemInfo
	{
		public static string processorType
		{
			get { return CpuInfo("model name") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static int processorFrequency
		{
			get
			{
				double mhz;
				return double.TryParse(CpuInfo("cpu MHz"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out mhz) ? (int)mhz : 0;
			}
		}

		public static int systemMemorySize
		{
			// Memory the .NET garbage collector may use, in megabytes, which a container or heap
			// limit can cap below the machine's physical memory.
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static string graphicsDeviceName
		{
			get { return "None"; }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		static string CpuInfo(string key)
		{
			if (!File.Exists("/proc/cpuinfo"))
				return null;
			foreach (string line in File.ReadLines("/proc/cpuinfo"))
			{
				if (line.StartsWith(key))
					return line.Substring(line.IndexOf(':') + 1).Trim();
			}
			return null;
		}
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}
}
