// Stand-in for Unity's asset, audio and animation classes (not Unity). Assets come from what
// StandIn holds; audio plays for the clip's length; animator states advance with frames.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			return new ResourceRequest(() =>
			{
				Object asset;
				return StandIn.ResourceAssets.TryGetValue(path, out asset) && type.IsInstanceOfType(asset) ? asset : null;
			});
		}
	}

	public class AssetBundle : Object
	{
		internal static readonly List<string> loaded = new List<string>();
		string file;
		Dictionary<string, Object> assets;

		/// <summary>Null, with an error, for a missing file or one that is already loaded.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			Dictionary<string, Object> assets;
			if (!StandIn.BundleFiles.TryGetValue(path, out assets))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			if (loaded.Contains(path))
			{
				Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
				return null;
			}
			loaded.Add(path);
			AssetBundle bundle = new AssetBundle { file = path, assets = assets };
			bundle.name = Path.GetFileName(path);
			return bundle;
		}

		Object Find(string assetName)
		{
			foreach (KeyValuePair<string, Object> pair in assets)
			{
				if (string.Equals(pair.Key, assetName, StringComparison.OrdinalIgnoreCase))
					return pair.Value;
			}
			return null;
		}

		public bool Contains(string name)
		{
			return Find(name) != null;
		}

		public string[] GetAllAssetNames()
		{
			List<string> names = new List<string>();
			foreach (string key in assets.Keys)
				names.Add(key.ToLowerInvariant());
			return names.ToArray();
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			return new AssetBundleRequest(() =>
			{
				Object asset = Find(name);
				return asset != null && type.IsInstanceOfType(asset) ? new[] { asset } : new Object[0];
			});
		}

		public AssetBundleRequest LoadAllAssetsAsync(Type type)
		{
			return new AssetBundleRequest(() => new List<Object>(assets.Values).FindAll(type.IsInstanceOfType).ToArray());
		}

		/// <summary>
		/// The argument is ignored, so assets already loaded stay usable, where Unity with true
		/// destroys them.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			loaded.Remove(file);
			destroyed = true;
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }

		/// <summary>
		/// Only the length is kept; channels and stream are ignored, so the clip holds no sample
		/// data.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip { length = (float)lengthSamples / frequency };
			clip.name = name;
			return clip;
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		bool paused;
		float playedTime;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;

		public bool isPlaying
		{
			get { return playing && !paused; }
		}

		/// <summary>Playback position: kept while paused, 0 once stopped or played out.</summary>
		public float time
		{
			get { return playing ? playedTime : 0; }
		}

		/// <summary>Resumes a paused source; otherwise starts the clip from the beginning.</summary>
		public void Play()
		{
			if (!paused)
				playedTime = 0;
			playing = clip != null;
			paused = false;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			paused = playing;
		}

		public void UnPause()
		{
			paused = false;
		}

		void OnEnable()
		{
			if (playOnAwake)
				Play();
		}

		// A clip that is not looping stops once its length has played.
		void Update()
		{
			if (!isPlaying)
				return;
			playedTime += Time.unscaledDeltaTime;
			if (playedTime >= clip.length)
			{
				if (loop)
					playedTime -= clip.length;
				else
					Stop();
			}
		}
	}

	public struct AnimatorStateInfo
	{
		internal int hash;
		internal float time;
		internal bool looping;

		public int shortNameHash
		{
			get { return hash; }
		}

		public float normalizedTime
		{
			get { return time; }
		}

		public bool loop
		{
			get { return looping; }
		}
	}

	public class Animator : Behaviour
	{
		internal readonly Dictionary<int, KeyValuePair<float, bool>> states = new Dictionary<int, KeyValuePair<float, bool>>();
		int current;
		float normalizedTime;

		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in name)
					hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		public void Play(string stateName)
		{
			int hash = StringToHash(stateName);
			if (!states.ContainsKey(hash))
			{
				Debug.LogWarning("Animator.GotoState: State could not be found");
				return;
			}
			current = hash;
			normalizedTime = 0;
		}

		/// <summary>
		/// The layer index is ignored: the one state list serves every layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			KeyValuePair<float, bool> state;
			states.TryGetValue(current, out state);
			return new AnimatorStateInfo { hash = current, time = normalizedTime, looping = state.Value };
		}

		// Play switches states at once, so no transition is ever under way.
		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		void Update()
		{
			KeyValuePair<float, bool> state;
			if (states.TryGetValue(current, out state) && state.Key > 0)
				normalizedTime += Time.deltaTime / state.Key;
		}
	}

	/// <summary>Only held in lists by Jalledex.Context; nothing evaluates it.</summary>
	public class AnimationCurve
	{
	}
}
