/*
 * Runs the engine's one-time startup and shutdown and serves the shared JSON configuration.
 * EngineBehaviour sets MainBehaviour and then calls StartUp. StartUp loads Engine.cfg into the
 * static Configs table and prepares assets, timers, sound and UI. It then builds the modules
 * listed under the "Module" key by reflection and raises the init callbacks. Each frame the host
 * behaviour forwards Update, and its destruction calls Shutdown, which finalizes modules in
 * reverse order. The static Get/Set helpers load the config lazily, so they also work before
 * startup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJsonExtensions;
using UnityEngine;

namespace Jalledex
{
	// 引擎
	public class Engine : Singleton<Engine> 
	{
		public const string EngineConfigPath = "Engine.cfg";
		public const string LocalizationPath = "Localization.csv";

		/// <summary>
		/// Root of the decoded Engine.cfg, null until LoadConfig succeeds. The decoded JSON root
		/// must be an object, because the cast to Hashtable throws for any other non-null value.
		/// </summary>
		public static Hashtable Configs;

		Localization localization;
		public Action OnEngineInited;
		/// <summary>
		/// Raised once during StartUp, after the modules are initialized, always with a null
		/// argument.
		/// </summary>
		public Action<LoadQueue> OnLoadQueueInited;

		MonoBehaviour mainBehaviour;
		/// <summary>
		/// Reading this before startup runs EngineBehaviour.StartUp, which creates the host object
		/// and assigns the value through the internal setter.
		/// </summary>
		public MonoBehaviour MainBehaviour
		{
			get
			{
				// if not startup, then do startup
				if (mainBehaviour == null)
				{
					EngineBehaviour.StartUp();
				}
				return mainBehaviour;
			}
			internal set
			{
				mainBehaviour = value;
			}
		}

		/// <summary>
		/// Goes through MainBehaviour, so reading it can trigger startup; startup itself uses it to
		/// attach TimerManager and Statistics.
		/// </summary>
		public GameObject GameObject
		{
			get
			{
				if (MainBehaviour != null)
				{
					return MainBehaviour.gameObject;
				}
				else
				{
					return null;
				}
			}
		}

		bool isStartup = false;
		public bool IsStartUp
		{
			get { return isStartup; }
		}


		/// <summary>
		/// Taken from the current screen at startup and replaced by SetResolution.
		/// </summary>
		int resolution_width;
		int resolution_height;
		bool is_fullscreen;
		public void SetResolution(int w, int h, bool fullscreen)
		{
			resolution_width = w;
			resolution_height = h;
			is_fullscreen = fullscreen;

			Screen.SetResolution(w, h, fullscreen);
		}

		/// <summary>
		/// Subscribed to Unity's log for as long as the engine is started; only Exception and Error
		/// entries are copied to the log file, with their stack traces.
		/// </summary>
		void HandleException(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception || type == LogType.Error)
			{
				Debugger.LogFile(string.Format("Error : type={0} condition={1}\n stackTrace:{2}", type, condition, stackTrace));
			}
		}

		/// <summary>
		/// Built on first access: the CSV is loaded once and the language is fixed at that point.
		/// </summary>
		public Localization Localization
		{
			get
			{
				if (localization == null)
				{
					localization = new Localization();
					localization.LoadCSV(AssetManager.LoadBytes(LocalizationPath));
					localization.SelectLanguage("simplified-chinese");
				}
				return localization;
			}
		}

		/// <summary>
		/// Background and sleep settings are applied on every call, but the rest runs only once
		/// until Shutdown clears the flag.
		/// </summary>
		public void StartUp()
		{
			if (!Application.isPlaying)
			{
				Debugger.Error("Can't call engine StartUp when application is not running!!!");
				return;
			}

			Application.runInBackground = !Application.isMobilePlatform;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			if (isStartup)
			{
				return;
			}
			// Set before initialization, so a nested call while startup is in progress returns at
			// once.
			isStartup = true;

			resolution_width = Screen.currentResolution.width;
			resolution_height = Screen.currentResolution.height;
			is_fullscreen = Screen.fullScreen;

			try
			{
				// Subscribed first so errors raised by the following steps already reach the log
				// file.
				Application.logMessageReceived += HandleException;

				// Must precede InitModules and the "Test" lookup, which both read Configs. If the
				// file is missing, Configs stays null and InitModules throws, which ends in the
				// catch below.
				LoadConfig();
				AssetManager.InitLoader();
				// TimerManager sets its static Instance when the component is created, so timers
				// built from here on attach to its root timer.
				Util.GetOrAddComponent<TimerManager>(GameObject);	
				AssetBundleManager tmp = AssetBundleManager.Instance;	

				SoundManager.Instance.Init();
				UIPanelManager.Instance.Initialize();

				ReflectionEntry.InitExportedTypes();
				InitModules();

				if(OnLoadQueueInited != null)
				{
					OnLoadQueueInited(null);
				}

				if(OnEngineInited != null)
				{
					OnEngineInited();
				}

				// Adds the Statistics component only when the config's "Test" value reads as true.
				if(GetBool("Test", false))
				{
					Util.GetOrAddComponent<Statistics>(GameObject);	
				}
			}
			catch(Exception e)
			{
				// A failing step rolls back through Shutdown, which clears the started flag so
				// StartUp can be tried again.
				Debugger.Error("Engine startup failed:{0}", e.ToString());
				Shutdown();
			}
		}

		/// <summary>
		/// Also reached when StartUp fails, so modules initialized before the failure are still
		/// finalized.
		/// </summary>
		public void Shutdown()
		{
			isStartup = false;
			Application.logMessageReceived -= HandleException;

			if(mModuleList != null)
			{
				// Modules are finalized in the reverse of the order they were added.
				for (int i = mModuleList.Count - 1; i >= 0; --i)
				{
					mModuleList[i].Final(this);
				}
				mModuleList.Clear();
			}
			AssetManager.Final();
		}

		/// <summary>
		/// Kept in registration order so Shutdown can finalize in reverse.
		/// </summary>
		List<IModule> mModuleList = new List<IModule>();
		/// <summary>
		/// Ignores null, which is what a configured class that doesn't implement IModule yields,
		/// and ignores an instance already in the list. It does not call Initialize.
		/// </summary>
		public void AddModule(IModule m)
		{
			if (m == null)
				return ;
			if (mModuleList.Contains(m))
				return ;

			mModuleList.Add(m);
		}
			
		/// <summary>
		/// On a missing file it logs and leaves Configs as it was; it is static so the getters can
		/// call it before startup.
		/// </summary>
		public static void LoadConfig()
		{
			string str = AssetManager.LoadAsString(EngineConfigPath);
			if(str == null)
			{
				Debugger.Error("Load config failed! {0}", EngineConfigPath);
				return;
			}

			// let's try parse the config into hashtable
			Configs = (Hashtable)MiniJsonExtensions.MiniJson.JsonDecode(str);
		}

		/// <summary>
		/// Expects entries like {"Class": ..., "DLL": ...} under "Module". An entry missing either
		/// field, or naming a type that can't be found, is skipped with a warning, and the rest
		/// still load in list order.
		/// </summary>
		void InitModules()
		{
			ArrayList list = Configs["Module"] as ArrayList;
			if(list != null)
			{
				for(int i=0;i<list.Count;++i)
				{
					Hashtable elt = list[i] as Hashtable;

					object c = elt["Class"];
					object d = elt["DLL"];
					if(c == null || d == null)
					{
						Debugger.Warning("Load module index:{0} failed", i);
						continue;
					}

					Type type = Util.GetType(c.ToString(), d.ToString());
					if(type == null)
					{
						Debugger.Warning("Load module {0},{1} failed", c, d);
						continue;
					}

					IModule module = Activator.CreateInstance(type) as IModule;
					// Added before Initialize, so a module whose Initialize throws is still
					// finalized by the Shutdown that the startup catch calls.
					AddModule(module);
					if(module != null)
					{
						// Measured in real time, so the logged figure is in seconds and ignores
						// time scale.
						float startT = UnityEngine.Time.realtimeSinceStartup;
						module.Initialize(this);
						float endT = UnityEngine.Time.realtimeSinceStartup;

						Debugger.Log("InitModule {0} used time:{1}", c, endT-startT);
					}
				}
			}
		}
			
		/// <summary>
		/// Runs the coroutine on the host behaviour, which is started first if needed; a null
		/// coroutine gives null.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator coroutine)
		{
			if (coroutine != null)
			{
				return MainBehaviour.StartCoroutine(coroutine);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The factory is invoked right away to obtain the enumerator.
		/// </summary>
		public Coroutine StartCoroutine(Func<IEnumerator> func)
		{
			if (func != null)
			{
				return MainBehaviour.StartCoroutine(func());
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Values are turned into text with ToString, so numbers and booleans from the JSON come
		/// back as strings. A missing key yields defaultValue, and a null default yields an empty
		/// string; for example, GetString("Absent") returns "".
		/// </summary>
		public static string GetString(string key,string defaultValue = "")
		{
			if (Configs == null)
			{
				LoadConfig();
			}

			// A config that failed to load reads as empty.
			object s = Configs == null ? null : Configs[key];
			if (s == null)
			{
				s = string.IsNullOrEmpty(defaultValue)? string.Empty: defaultValue;
			}
			return s.ToString();
		}

		/// <summary>
		/// The default is round-tripped through text; a stored value whose text isn't an integer,
		/// such as "1.5", makes int.Parse throw.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0)
		{
			string s = GetString(key, defaultValue.ToString());
			return int.Parse(s);
		}

		/// <summary>
		/// Parses with the current culture, which is also the culture used to format the default.
		/// </summary>
		public static float GetFloat(string key, float defaultValue = 0.0f)
		{
			string s = GetString(key, defaultValue.ToString());
			return float.Parse(s);
		}

		/// <summary>
		/// True only when the text, lower-cased, is exactly "true": a JSON true or "TRUE" gives
		/// true, while "1" or "yes" gives false.
		/// </summary>
		public static bool GetBool(string key, bool defaultValue = false)
		{
			string s = GetString(key, defaultValue.ToString());
			return s.ToLower().Equals("true");
		}

		/// <summary>
		/// Returns the raw decoded value, or null when the key is absent or the config could not
		/// load.
		/// </summary>
		public static object GetObject(string key)
		{
			if (Configs == null)
			{
				LoadConfig();
			}

			return Configs == null ? null : Configs[key];
		}

		/// <summary>
		/// Changes only the in-memory table; nothing is written back to Engine.cfg. It needs the
		/// config to have loaded.
		/// </summary>
		public static void SetObject(string key, object value)
		{
			if (Configs == null)
			{
				LoadConfig();
			}

			Configs[key] = value;
		}

		/// <summary>
		/// Called every frame by EngineBehaviour; main-thread callbacks queued through SyncHelp run
		/// before the UI panels update.
		/// </summary>
		internal void Update()
		{
            SyncHelp.Instance.Update();

			UIPanelManager.Instance.Update();
		}
			
		internal void OnDestroy()
		{
			Shutdown();
		}
	}


}
