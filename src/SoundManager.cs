/*
 * Plays background music on one persistent AudioSource and sound effects on pooled copies of a
 * template source. Init, called during engine startup, creates a scene-surviving
 * "PlayingAudioSources" object that holds the music source and parents the template and each
 * effect clone. Each effect carries AutoDestroyAudio, which hands a finished non-looping clone
 * back to GameObjectPool. Master volume goes through AudioListener.volume: PauseMusic silences the
 * listener and ResumeMusic restores the last MainVolume.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Jalledex
{
    /// <summary>
    /// Releases its object once a non-looping clip has had time to finish and the source is no
    /// longer playing.
    /// </summary>
    public class AutoDestroyAudio : MonoBehaviour
    {
        AudioSource audioSource;

        float passedTime;
        /// <summary>
        /// Resets on every enable, so an object that is enabled again times its new clip from zero.
        /// </summary>
        void OnEnable()
        {
            passedTime = 0.0f;
        }

        void Start()
        {
            audioSource = GetComponent<AudioSource>();
        }

        void Update()
        {
            // Looping sources are never released by this component.
            if (audioSource.loop)
            {
                return;
            }

            // Counts scaled frame time against the clip length. For example, a 2 s clip paused at
            // 1.2 s keeps time 1.2 and is kept even after 2 s have passed, until it is stopped or
            // resumed and played out.
            passedTime += Time.deltaTime;
            if (passedTime >= audioSource.clip.length)
            {
                // A paused source keeps its playback time; a stopped or played-out one is back at 0.
                if (!audioSource.isPlaying && audioSource.time == 0)
                {
                    GameObjectPool.DestroyObject(gameObject);
                }
            }
        }
    }

    public class SoundManager : Singleton<SoundManager>
    {
        /// <summary>
        /// Read only when playback starts, so changing it does not affect sources already playing.
        /// </summary>
        public float MusicVolume = 1.0f;
        public float EffectVolume = 1.0f;

        float _mainVolume;
        /// <summary>
        /// The setter also remembers the level that ResumeMusic restores after PauseMusic zeroes
        /// the listener.
        /// </summary>
        public float MainVolume
        {
            get
            {
                return _mainVolume;
            }
            set
            {
                AudioListener.volume = value;
                this._mainVolume = value;
            }
        }

        public bool _isMusicEnable = true;
        /// <summary>
        /// Setting it always acts, even when the value is unchanged: true calls ResumeMusic and
        /// false stops the music.
        /// </summary>
        public bool IsMusicEnable
        {
            get
            {
                return _isMusicEnable;
            }
            set
            {
                _isMusicEnable = value;
                if (_isMusicEnable)
                {
                    ResumeMusic();
                }
                else
                {
                    StopMusic();
                }
            }
        }

        public bool _isEffectEnable = true;
        /// <summary>
        /// Only gates new effects and ResumeEffect; effects already playing continue.
        /// </summary>
        public bool IsEffectEnable
        {
            get
            {
                return _isEffectEnable;
            }
            set
            {
                _isEffectEnable = value;
            }
        }

        Transform soundTransformPool;
        GameObject audioObject;
        /// <summary>
        /// Must run before any other call here, since the music source and the template are created
        /// only now; a second call creates a second set of objects.
        /// </summary>
        public void Init()
        {
            soundTransformPool = new GameObject("PlayingAudioSources").transform;
            UnityEngine.Object.DontDestroyOnLoad(soundTransformPool.gameObject);

            mMusic = soundTransformPool.gameObject.AddComponent<AudioSource>();
            mMusic.playOnAwake = false;

            audioObject = new GameObject("AudioSourceTemplate");
            UnityEngine.Object.DontDestroyOnLoad(audioObject);
            AudioSource source = audioObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            audioObject.transform.SetParent(soundTransformPool);

            // Captured so ResumeMusic has a level to restore even if MainVolume was never set.
            _mainVolume = AudioListener.volume;
        }

		#region Effect

		/// <summary>
		/// Returns null when effects are disabled or the clip is null; otherwise the caller keeps
		/// the returned source to stop, pause or resume it.
		/// </summary>
		public AudioSource PlayEffect(AudioClip clip, bool loop)
        {
            if (!IsEffectEnable || clip == null)
            {
                return null;
            }
            GameObject go = GameObjectPool.Instantiate(audioObject);
            AudioSource audioSource = go.GetComponent<AudioSource>();
            // Renames the clone's GameObject after the clip.
            audioSource.name = clip.name;
            audioSource.transform.SetParent(soundTransformPool);
            audioSource.clip = clip;
            audioSource.loop = loop;
            audioSource.volume = this.EffectVolume;
            audioSource.Play();

			// GetOrAdd, so a clone that already carries the component does not get a second one.
			Util.GetOrAddComponent<AutoDestroyAudio> (audioSource.gameObject);

			return audioSource;
        }

		/// <summary>
		/// Stopping puts a non-looping source's time back to 0, so AutoDestroyAudio releases it
		/// once the clip length has passed.
		/// </summary>
		public void StopEffect(AudioSource audioSource)
		{
            if (audioSource == null)
            {
                return;
            }
            audioSource.Stop();
        }

		public void PauseEffect(AudioSource audioSource)
		{
            if (audioSource == null)
            {
                return;
            }

            audioSource.Pause();
        }

		/// <summary>
		/// Refused while effects are disabled.
		/// </summary>
		public void ResumeEffect(AudioSource audioSource)
        {
            if (audioSource == null || !IsEffectEnable)
            {
                return;
            }
            audioSource.UnPause();
        }

		#endregion

		#region Music

		/// <summary>
		/// Loads the clip asynchronously on the engine's host behaviour. Playback starts only when
		/// loading finishes, and the clip overload checks the enable flag again at that point.
		/// </summary>
		public void PlayMusic(string path, bool loop)
		{
			if (!IsMusicEnable)
			{
				return;
			}
			Engine.Instance.MainBehaviour.StartCoroutine(DoPlayMusic(path, loop));
		}

		/// <summary>
		/// Asking for the clip that is already playing keeps it going instead of restarting it;
		/// otherwise the music source restarts with the current MusicVolume.
		/// </summary>
		public void PlayMusic(AudioClip clip, bool loop)
		{
			if (!IsMusicEnable || clip == null || mMusic == null)
			{
				return;
			}
			if (mMusic.clip == clip && mMusic.isPlaying)
			{
				return;
			}
			this.StopMusic();

			mMusic.volume = MusicVolume;
			mMusic.clip = clip;
			mMusic.loop = loop;
			mMusic.Play();
		}

		System.Collections.IEnumerator DoPlayMusic(string path, bool loop)
		{
			LoadOperation operation = AssetManager.LoadResourceAsync(path);
			yield return Engine.Instance.MainBehaviour.StartCoroutine(operation);

			// A load that yields no AudioClip passes null, which the overload ignores.
			PlayMusic(operation.Asset as AudioClip, loop); 
		}

		public void StopMusic()
		{
			mMusic.Stop();
		}


		/// <summary>
		/// Zeroing the listener silences effects as well, not only music.
		/// </summary>
		public void PauseMusic()
		{
			mMusic.Pause();

			AudioListener.volume = 0.0f;
		}

		/// <summary>
		/// Returns before restoring the listener volume while music is disabled.
		/// </summary>
		public void ResumeMusic()
		{
			if (!IsMusicEnable)
			{
				return;
			}
			if (mMusic != null)
			{
				mMusic.Play();
			}
			AudioListener.volume = _mainVolume;
		}

		private AudioSource mMusic;
		public AudioSource Music
		{
			get
			{
				return mMusic;
			}
		}

		#endregion
	}
}
