/*
 * Creates the persistent host GameObject that carries the engine and forwards its Unity callbacks.
 * StartUp builds the object, registers this component as Engine's MainBehaviour, starts the engine
 * and marks the object to survive scene loads. Update and OnDestroy pass straight to Engine.
 */
using System;
using UnityEngine;

namespace Jalledex
{
	// 载体
	[DisallowMultipleComponent]
	public class EngineBehaviour : MonoBehaviour
	{
		static GameObject owner;
			
		public static void StartUp()
		{
			if (Application.isEditor && !Application.isPlaying)
			{
				Debugger.Error("Can't call EngineBehaviour StartUp in editor mode!");
				return;
			}

			if (isStartUp)
			{
				return;
			}
			// Set before the object is created, so any call made while startup is in progress
			// returns immediately.
			isStartUp = true;

			try
			{
				string resName = "JalledexEngine";
				owner = new GameObject();
				owner.name = resName;

				MonoBehaviour beh = Util.GetOrAddComponent<EngineBehaviour>(owner);
				// Must come before Engine.StartUp, which adds components to this object.
				Engine.Instance.MainBehaviour = beh;
				Engine.Instance.StartUp();

				UnityEngine.Object.DontDestroyOnLoad(owner);
			}
			catch(Exception e)
			{
				Debugger.Error("EngineBehaviour startup failed:{0}", e.ToString());
				// Destroying the host later runs its OnDestroy, which shuts the engine down as
				// well.
				Shutdown();
			}
		}

		static bool isStartUp = false;
		static void Shutdown()
		{
			isStartUp = false;
			if (owner != null)
			{
				UnityEngine.Object.Destroy(owner);
			}
		}

		void Update()
		{
			Jalledex.Engine.Instance.Update ();
		}

		void OnDestroy()
		{
			Jalledex.Engine.Instance.OnDestroy();
		}
	}
}
