/*
 * Base component whose Awake first makes sure the engine host exists.
 */
using UnityEngine;

namespace Jalledex
{
	[AddComponentMenu("Jalledex/Behaviour")]
	public class Behaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
			EngineBehaviour.StartUp ();
		}
	}
}
