/*
 * Lets a component receive timer-driven updates by declaring OnTimerUpdate, OnTimerFixedUpdate or
 * OnTimerLateUpdate. On the first OnEnable, each hook found by reflection becomes a Timer in the
 * matching mode. All of them sit under a per-component root timer whose priority comes from
 * TimerPriorityAttribute. Start runs them when IsAutoStart is set, OnDisable pauses them, a later
 * OnEnable continues them and OnDestroy stops them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Jalledex
{

/// <summary>
/// Placed on a TimerBehaviour subclass; higher values make its hooks run earlier in a frame. It is
/// read without inheritance, so each subclass needs its own.
/// </summary>
public class TimerPriorityAttribute : Attribute
{
	public int priority = 1;

	public TimerPriorityAttribute(int priority)
	{
		this.priority = priority;
	}
}

[AddComponentMenu("Jalledex/TimerBehaviour")]
public class TimerBehaviour : Behaviour
{
	protected Timer updateTimer;
	protected Timer fixedUpdateTimer;
	protected Timer lateUpdateTimer;

	private Timer rootTimer;
	/// <summary>
	/// Must be set before the first OnEnable to take effect; when it is null, the component's root
	/// timer hangs under the manager's root.
	/// </summary>
	protected Timer parentTimer;

	/// <summary>
	/// Read in Start, so it must be changed before then to keep the timers Idle.
	/// </summary>
	bool isAutoStart = true;
	public Timer UpdateTimer
	{
		get { return updateTimer; }
	}

	public Timer FixedUpdateTimer
	{
		get { return fixedUpdateTimer; }
	}
	public Timer LateUpdateTimer
	{
		get { return lateUpdateTimer; }
	}
	public Timer RootTimer
	{
		get { return rootTimer; }
	}

	public bool IsInited
	{
		get ;
		private set;
	}
	public bool IsAutoStart
	{
		get
		{
			return isAutoStart;
		}
		set
		{
			isAutoStart = value;
		}
	}
		
	/// <summary>
	/// Priority per concrete type, so the attribute is looked up once per type.
	/// </summary>
	static Dictionary<Type, int> priorities = new Dictionary<Type, int>();
	protected virtual void OnEnable()
	{
		// Continue acts only on paused timers, so timers that were never started stay Idle after
		// re-enabling.
		if(IsInited)
		{
			if (updateTimer != null)
			{
				updateTimer.Continue();
			}
			if (fixedUpdateTimer != null)
			{
				fixedUpdateTimer.Continue();
			}
			if (lateUpdateTimer != null)
			{
				lateUpdateTimer.Continue();
			}
			return;
		}
		IsInited = true;

        Type t = GetType();
        BindingFlags binding = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        // Each hook must be a single, non-overloaded instance method that takes a float and
        // returns bool, or GetMethod or CreateDelegate throws; returning false finishes its timer.
        MethodInfo updateMethod = t.GetMethod("OnTimerUpdate", binding);
        MethodInfo fixedUpdateMethod = t.GetMethod("OnTimerFixedUpdate", binding);
        MethodInfo lateUpdateMethod = t.GetMethod("OnTimerLateUpdate", binding);

		// not found
		if(updateMethod == null && fixedUpdateMethod == null && lateUpdateMethod == null)
		{
			// Without hooks no timers are built, and later enables take the branch above with
			// nothing to continue.
			return;
		}

		int p = 0;

		if(!priorities.TryGetValue(t, out p))
		{
			p = 1; // default

			object[] attributes = t.GetCustomAttributes(typeof(TimerPriorityAttribute), false);
			if(attributes != null && attributes.Length > 0)
			{
				TimerPriorityAttribute attr = (TimerPriorityAttribute)attributes[0];
				p = attr.priority;
			}

			priorities[t] = p;
		}


		Type funcType = typeof(Func<float, bool>);
        // Grouping node that is never started or registered; the hook timers hang under it.
        rootTimer = new Timer(null, TimerUpdateMode.Update, parent: parentTimer, priority: p);
        if (updateMethod != null)
        {
            updateTimer = new Timer((Func<float, bool>)Delegate.CreateDelegate(funcType, this, updateMethod), parent: rootTimer, priority: p);
        }
        if (fixedUpdateMethod != null)
        {
            fixedUpdateTimer = new Timer((Func<float, bool>)Delegate.CreateDelegate(funcType, this, fixedUpdateMethod), TimerUpdateMode.FixedUpdate, rootTimer, p);
        }
        if (lateUpdateMethod != null)
        {
            lateUpdateTimer = new Timer((Func<float, bool>)Delegate.CreateDelegate(funcType, this, lateUpdateMethod), TimerUpdateMode.LateUpdate, rootTimer, p);
        }
    }

    /// <summary>
    /// Pausing keeps the timers registered; the manager just skips them.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (updateTimer != null)
        {
            updateTimer.Pause();
        }
        if (fixedUpdateTimer != null)
        {
            fixedUpdateTimer.Pause();
        }
        if (lateUpdateTimer != null)
        {
            lateUpdateTimer.Pause();
        }
    }

    /// <summary>
    /// Registration needs TimerManager.Instance, which engine startup creates; Behaviour.Awake
    /// triggers that startup.
    /// </summary>
    protected void StartTimers()
    {
        if (updateTimer != null)
        {
            updateTimer.Start();
        }
        if (fixedUpdateTimer != null)
        {
            fixedUpdateTimer.Start();
        }
        if (lateUpdateTimer != null)
        {
            lateUpdateTimer.Start();
        }
    }

    protected void StopTimers()
    {
        if (updateTimer != null)
        {
            updateTimer.Stop();
        }
        if (fixedUpdateTimer != null)
        {
            fixedUpdateTimer.Stop();
        }
        if (lateUpdateTimer != null)
        {
            lateUpdateTimer.Stop();
        }
    }

    protected virtual void Start()
    {
        if (IsAutoStart)
        {
            StartTimers();
        }
    }

    /// <summary>
    /// The manager drops the stopped timers on its next pass.
    /// </summary>
    protected virtual void OnDestroy()
    {
        StopTimers();

        updateTimer = null;
        fixedUpdateTimer = null;
        lateUpdateTimer = null;
    }

}

}
