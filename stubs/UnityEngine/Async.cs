// Stand-in for Unity's coroutine and async-load types (not Unity). An AsyncOperation finishes on a
// later frame than the one that started it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitFor;
		float resumeTime;
		int steppedFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Ready
		{
			get
			{
				if (waitFor is Coroutine)
					return ((Coroutine)waitFor).done;
				if (waitFor is AsyncOperation)
					return ((AsyncOperation)waitFor).isDone;
				if (waitFor is WaitForSeconds)
					return Time.time >= resumeTime;
				return steppedFrame < Time.frameCount;
			}
		}

		internal void Stop()
		{
			done = true;
		}

		// Runs the routine to its next yield; a yielded IEnumerator runs nested at once.
		internal void Step()
		{
			steppedFrame = Time.frameCount;
			try
			{
				while (stack.Count > 0)
				{
					IEnumerator top = stack.Peek();
					if (!top.MoveNext())
					{
						stack.Pop();
						continue;
					}
					waitFor = top.Current;
					if (waitFor is IEnumerator)
					{
						stack.Push((IEnumerator)waitFor);
						continue;
					}
					if (waitFor is WaitForSeconds)
						resumeTime = Time.time + ((WaitForSeconds)waitFor).seconds;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			done = true;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal readonly int frame;
		internal Action load;
		bool done;

		internal AsyncOperation(Action load)
		{
			this.load = load;
			frame = Time.frameCount;
			StandIn.operations.Add(this);
		}

		public bool isDone
		{
			get { return done; }
		}

		/// <summary>
		/// Only 0 or 1 here, where Unity also reports values in between while a load runs.
		/// </summary>
		public float progress
		{
			get { return done ? 1f : 0f; }
		}

		internal void Finish()
		{
			try
			{
				load();
			}
			finally
			{
				done = true;
			}
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		Object found;

		internal ResourceRequest(Func<Object> find) : base(null)
		{
			load = () => found = find();
		}

		public Object asset
		{
			get { return found; }
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		Object[] found = new Object[0];

		internal AssetBundleRequest(Func<Object[]> find) : base(null)
		{
			load = () => found = find();
		}

		public Object asset
		{
			get { return found.Length > 0 ? found[0] : null; }
		}

		public Object[] allAssets
		{
			get { return found; }
		}
	}
}
