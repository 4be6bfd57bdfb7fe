/*
 * Runs callbacks on Unity's Update, LateUpdate or FixedUpdate through a tree of Timer nodes. Each
 * Timer keeps its own TimeScale and State, and every change is pushed down its subtree. A node's
 * effective scale is the product of the scales up to the root, and its effective state is the
 * highest TimerState on that path. Start registers a timer with the TimerManager component, which
 * keeps one priority-ordered list per update mode, applies Delay and Duration and calls the
 * callback with elapsed time. A callback returning false, or a call to Stop, marks the timer
 * finished, and the manager drops it on its next pass.
 */
using System;
using System.Collections.Generic;
using MiniJsonExtensions;
using UnityEngine;

namespace Jalledex
{
	// 定时器

	public class Timer
	{
		/// <summary>
		/// Without an explicit parent the timer hangs under the manager's root timer, and with no
		/// manager it has no parent. A new timer is Idle and unregistered until Start.
		/// </summary>
		public Timer(Func<float, bool> func,
			TimerUpdateMode mode = TimerUpdateMode.Update,
			Timer parent = null,
			int priority = 1
		)
		{
			this.updateFunc = func;
			this.updateMode = mode;
			this.priority = priority;

			Parent = parent != null ?
				parent : // 明确指定父节点
				TimerManager.Instance != null ?
					TimerManager.Instance.RootTimer : // 系统中存在Timer的管理器, 默认挂在根节点下
					null;  // 没有管理器, Update信号无法传递到此timer
		}

		/// <summary>
		/// Creates a child timer with this timer's update mode.
		/// </summary>
		public Timer Create(Func<float, bool> func, int priority = 1)
		{
			return new Timer(func, updateMode, this, priority);
		}

		/// <summary>
		/// Needs a TimerManager. It registers only on the first Start after creation or after Stop,
		/// so repeated calls add no duplicate; it also resumes a paused timer.
		/// </summary>
		public void Start()
		{
			//记录下状态
			if(!isRegist)
			{
				isRegist = true;
				//开始更新
				TimerManager.Instance.Regist(this);
			}

			if(State == TimerState.Running)
			{
				return;
			}

			State = TimerState.Running;
		}

		public void Pause()
		{
			if(State == TimerState.Paused)
			{
				return;
			}
			State = TimerState.Paused;
		}

		/// <summary>
		/// Acts only on a paused timer, so it does not start an Idle or Stopped one.
		/// </summary>
		public void Continue()
		{
			if(State == TimerState.Paused)
			{
				State = TimerState.Running;
			}
		}

		/// <summary>
		/// The manager removes this timer on its next pass, and a later Start registers it again.
		/// </summary>
		public void Stop()
		{
			if(State == TimerState.Stopped)
			{
				return;
			}
			State = TimerState.Stopped;
			TimerManager.Instance.Unregist(this);
			isRegist = false;
		}

		public bool UnscaleTime { get; set; }  // 是否根据TimeScale来缩放时间的变化, 若为true则不受TimeScale的影响
		public float Delay { get; set; }    //开始执行延时
		public float Duration { get; set; }//动作执行间隔时间
		public float PassedTime { get; set; }//动作已经执行的时间
		internal float ExecTime { get; set; }//动作执行的实际进度
		/// <summary>
		/// Uses Unity's scaled frame time times the hierarchy scale, whatever UnscaleTime says; the
		/// manager works out the value passed to the callback on its own.
		/// </summary>
		public float deltaTime 
		{
			get
			{
				return Time.deltaTime * TimeScaleInHierarchy;
			}
		}

		public float fixedDeltaTime
		{
			get
			{
				return Time.fixedDeltaTime * TimeScaleInHierarchy;
			}
		}

		/// <summary>
		/// Higher values run earlier within a frame, since the manager keeps each list in ascending
		/// priority and walks it from the end.
		/// </summary>
		internal int priority;
		/// <summary>
		/// Set when the callback returns false or Stop is called, and cleared when the manager adds
		/// the timer; a finished timer is removed on the manager's next pass.
		/// </summary>
		internal bool isFinished = false;

		public bool IsFinished
		{
			get
			{
				return isFinished;
			}
		}

		public TimerUpdateMode UpdateMode
		{
			get
			{
				return updateMode;
			}
		}
			
		public Func<float, bool> UpdateFunc
		{
			get
			{
				return updateFunc;
			}
		}

		public TimerState StateInHierarchy
		{
			get
			{
				return stateInHierarchy;
			}
		}
		/// <summary>
		/// Every assignment recomputes the hierarchy state of this timer and all its descendants.
		/// </summary>
		public TimerState State
		{
			get
			{
				return state;
			}
			private set
			{
				state = value;
				OnStateChanged_();
			}
		}
		public float TimeScaleInHierarchy
		{
			get
			{
				return timeScaleInHierarchy;
			}
		}

		public float TimeScale
		{
			get
			{
				return timeScale;
			}
			set
			{
				timeScale = value;
				OnTimeScaleChanged_();
			}
		}

		public Action<float, float> OnTimeScaleChanged;

		/// <summary>
		/// Moving a timer updates both parents' child lists, then recomputes scale and state for
		/// the moved subtree.
		/// </summary>
		public Timer Parent
		{
			get
			{
				return parent;
			}
			set
			{
				if (value == parent)
					return;

				//remove from last parent
				if (parent != null)
				{
					parent.children.Remove(this);
				}

				parent = value;

				//add to new parent
				if (parent != null)
				{
					if (parent.children == null)
						parent.children = new List<Timer>();
					parent.children.Add(this);
				}

				OnParentChanged();
			}
		}


		private float timeScaleInHierarchy = 1.0f;
		private float timeScale = 1.0f;
		/// <summary>
		/// Multiplies the scales from this node up to the root; for example, a parent at 0.5 and a
		/// child at 2 give the child 1.0.
		/// </summary>
		private float CalcTimeScaleInHierarchy()
		{
			Timer p = this;
			float s = 1.0f;
			while (p != null)
			{
				s *= p.timeScale;
				p = p.parent;
			}
			return s;
		}

		/// <summary>
		/// Refreshes the effective scale of this node and every descendant, then raises the event
		/// with the node's own scale and the effective one.
		/// </summary>
		protected void OnTimeScaleChanged_()
		{
			timeScaleInHierarchy = CalcTimeScaleInHierarchy();
			if (children != null)
			{
				for (int i = 0; i < children.Count;++i)
				{
					children[i].OnTimeScaleChanged_();
				}
			}
			if(OnTimeScaleChanged != null)
			{
				OnTimeScaleChanged(timeScale, timeScaleInHierarchy);
			}
		}

		private TimerState stateInHierarchy = TimerState.Idle;
		private TimerState state = TimerState.Idle;
		/// <summary>
		/// Picks the greatest TimerState value found from this node up to the root, so the enum's
		/// declaration order decides which state overrides.
		/// </summary>
		private TimerState CalcStateInHierarchy()
		{
			Timer p = this;
			TimerState s = TimerState.Idle;
			while (p != null)
			{
				if (s < p.state)
				{
					s = p.state;
				}
				p = p.parent;
			}
			return s;
		}

		protected void OnStateChanged_()
		{
			stateInHierarchy = CalcStateInHierarchy();
			if (children != null)
			{
				for (int i = 0; i < children.Count; ++i)
				{
					children[i].OnStateChanged_();
				}
			}
		}

		private Func<float, bool> updateFunc;
		private TimerUpdateMode updateMode;
		private List<Timer> children;
		private Timer parent;
		private bool isRegist = false;

		protected void OnParentChanged()
		{
			OnTimeScaleChanged_();
			OnStateChanged_();
		}

		/// <summary>
		/// A null callback leaves isFinished unchanged, so a grouping timer such as the root never
		/// finishes by itself.
		/// </summary>
		internal void DoUpdate(float deltaTime)
		{
			if (UpdateFunc != null)
			{
				isFinished = !UpdateFunc(deltaTime);
			}
		}
	}

	/// <summary>
	/// Unity component that drives all registered timers; engine startup adds it to the host
	/// object.
	/// </summary>
	public class TimerManager : MonoBehaviour
	{
		List<Timer> updateTimers = new List<Timer>();
		List<Timer> lateUpdateTimers = new List<Timer>();
		List<Timer> fixedUpdateTimers = new List<Timer>();
		/// <summary>
		/// Timers registered while a list is being walked wait here and move into their lists at
		/// the start of the next pass of any mode.
		/// </summary>
		List<Timer> addingTimers = new List<Timer>();

		bool isUpdating = false;
		/// <summary>
		/// Instance is assigned before the root timer is built, so the root's constructor reads
		/// RootTimer while it is still null and the root gets no parent.
		/// </summary>
		public TimerManager()
		{
			Debugger.Assert(Instance == null);
			TimerManager.Instance = this;
            rootTimer = new Timer(null, priority: 1);
		}

		public Timer RootTimer
		{
			get
			{
				return rootTimer;
			}
		}

		/// <summary>
		/// Keeps the list in ascending priority: the timer goes right after the last entry with
		/// lower priority, so among equals it lands in front. For example, [1,1,3] plus a 2 gives
		/// [1,1,2,3], and plus a 1 puts it at index 0. A timer already present is not inserted
		/// again, but its finished flag is still cleared, so a Stop followed by a Start before the
		/// next pass keeps it.
		/// </summary>
		void Add(List<Timer> timers, Timer timer)
		{
			bool block = false;
			int index = 0;
			for (int i = 0; i < timers.Count; ++i)
			{
				var t = timers[i];
				if (!block)
				{
					block = t == timer;
				}
				if (timer.priority > t.priority)
				{
					index = i + 1;
				}
			}
			if(!block)
			{
				timers.Insert(index, timer);
			}
			timer.isFinished = false;
		}

		public void Regist(Timer timer)
		{
			if(isUpdating)
			{
				addingTimers.Add(timer);
			}
			else
			{
                switch (timer.UpdateMode)
                {
                    case TimerUpdateMode.Update:
                        Add(updateTimers, timer);
                        break;
                    case TimerUpdateMode.LateUpdate:
                        Add(lateUpdateTimers, timer);
                        break;
                    case TimerUpdateMode.FixedUpdate:
                        Add(fixedUpdateTimers, timer);
                        break;
                }
			}
		}

		/// <summary>
		/// Removal is deferred: the timer stays in its list until the next pass removes it.
		/// </summary>
		internal void Unregist(Timer timer)
		{
			timer.isFinished = true;
		}

        Timer rootTimer;
		private void DoUpdate(List<Timer> timers, bool isFixed)
		{
			// adding
			if (addingTimers.Count > 0)
			{
				// Registered now, while isUpdating is false, so they go straight into their lists.
				for (int i = addingTimers.Count - 1; i >= 0; --i)
				{
                    Regist(addingTimers[i]);
				}
				addingTimers.Clear();
			}

			// return if empty
			if (timers.Count <= 0)
			{
				return;
			}

			isUpdating = true;

			// Walks backwards so RemoveAt does not skip entries and the highest priority runs
			// first.
			for (int i = timers.Count - 1; i >= 0; --i)
			{
				var t = timers[i];
				if(t.IsFinished)
				{
					timers.RemoveAt(i);
					continue;
				}
				// Only timers whose own state is Running are ticked, and none whose effective
				// state is Paused or Stopped.
				if(t.State != TimerState.Running)
				{
					continue;
				}
				if(t.StateInHierarchy == TimerState.Paused || t.StateInHierarchy == TimerState.Stopped)
				{
					continue;
				}
				// calc delta time in hierarchy
				float deltaTime = (isFixed ? UnityEngine.Time.fixedDeltaTime : t.UnscaleTime ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime) * t.TimeScaleInHierarchy;
				// The delta uses fixedDeltaTime in fixed passes whatever UnscaleTime says, then
				// the effective scale. On the frame the delay runs out, only time beyond Delay
				// counts. For example, with Delay 1, Duration 0.5, PassedTime 0.9 and a delta of
				// 0.8, PassedTime becomes 1.7 and ExecTime 0.7, giving one call with 0.5 and 0.2
				// carried over.
				bool firstTick = t.PassedTime < t.Delay;
				t.PassedTime += deltaTime;
				if(t.PassedTime < t.Delay)
				{
					continue;
				}
				if(firstTick)
				{
					t.ExecTime = t.PassedTime - t.Delay;
				}
				else
				{
					t.ExecTime += deltaTime;
				}
				// With a positive Duration the callback receives Duration once per whole duration
				// built up, so a slow frame can fire it several times; it stops early once the
				// timer finishes. Otherwise it gets this frame's delta once.
				if(t.Duration > 0)
				{
					while(t.ExecTime >= t.Duration)
					{
						t.ExecTime -= t.Duration;
						t.DoUpdate(t.Duration);
						if(t.IsFinished)
						{
							break;
						}
					}
				}
				else
				{
					//update by delta time
					t.DoUpdate(deltaTime);
				}
			}

			isUpdating = false;
		}
		/// <summary>
		/// Each Unity callback processes only its own list.
		/// </summary>
		void Update()
		{
			DoUpdate(updateTimers, false);
		}
		void LateUpdate()
		{
			DoUpdate(lateUpdateTimers, false);
		}
		void FixedUpdate()
		{
			DoUpdate(fixedUpdateTimers, true);
		}
		/// <summary>
		/// Set by the constructor; Timer reads it to find the default parent and to register.
		/// </summary>
		public static TimerManager Instance;
	}
}
