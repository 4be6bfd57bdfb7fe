// The host's part, as the Unity player plays it: the player runs, a Jalledex.Behaviour on a new
// GameObject starts the engine from StreamingAssets/Engine.cfg, frames run for three seconds, and
// destroying the engine's host object stops it.
using System;
using System.Collections;
using Jalledex;
using UnityEngine;

static class Program
{
	static void Main()
	{
		StandIn.IsPlaying = true;
		new GameObject("Main").AddComponent<Jalledex.Behaviour>();
		ArrayList modules = Engine.GetObject("Module") as ArrayList;
		Console.WriteLine("engine started: {0}, host object: {1}, modules in config: {2}",
			Engine.Instance.IsStartUp, Engine.Instance.GameObject.name, modules == null ? 0 : modules.Count);

		for (int frame = 0; frame < 180; frame++)
		{
			StandIn.Frame();
		}
		Console.WriteLine("ran {0} frames, {1:F1} seconds", Time.frameCount, Time.time);

		UnityEngine.Object.Destroy(Engine.Instance.GameObject);
		StandIn.Frame();
		Console.WriteLine("engine stopped: {0}", !Engine.Instance.IsStartUp);
	}
}
