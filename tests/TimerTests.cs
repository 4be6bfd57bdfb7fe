/*
 * Tests Timer, which runs a function each frame with a delta and stops when the function returns
 * false. The tests cover a start delay, fixed-duration steps that carry leftover time, Start,
 * Pause, Continue and Stop states, time scale and pause inherited from a parent timer, priority
 * order, and separate passes for each update mode. TimerBehaviour is tested too: it creates timers
 * for its OnTimer methods by name and pauses them while the object is inactive. StandIn.Frame
 * advances one frame by the given delta.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Jalledex.Tests
{
    public class TimerTests
    {
        public TimerTests()
        {
            Harness.Restart();
        }

        [Fact]
        public void DelayThenWholeDurationStepsWithCarry()
        {
            List<float> steps = new List<float>();
            // With a Duration set, the function runs once per whole 0.05 s step and receives the
            // step length; the first 0.1 s goes to the delay.
            Timer timer = new Timer(d => { steps.Add(d); return true; }) { Delay = 0.1f, Duration = 0.05f };
            timer.Start();
            // 0.08 s is still inside the 0.1 s delay.
            StandIn.Frame(0.08f);
            Assert.Empty(steps);
            StandIn.Frame(0.1f);      // 0.08 past the delay: one step, 0.03 carried
            Assert.Equal(new[] { 0.05f }, steps);
            StandIn.Frame(0.08f);     // 0.11: two steps
            Assert.Equal(3, steps.Count);

            // Whole steps that leave no carry go on one step at a time.
            List<float> tenths = new List<float>();
            new Timer(d => { tenths.Add(d); return true; }) { Duration = 0.1f }.Start();
            // Twenty frames of 0.05 s make 1.0 s, which is ten steps of 0.1 s.
            StandIn.Frames(20, 0.05f);
            Assert.Equal(10, tenths.Count);
        }

        [Fact]
        public void FinishedPausedAndStoppedTimersDoNotRun()
        {
            int calls = 0;
            // The function returns false on its third call, since ++calls then reaches 3, and that
            // finishes the timer.
            Timer timer = new Timer(d => ++calls < 3);
            StandIn.Frame();
            Assert.Equal(0, calls);   // not started

            timer.Start();
            timer.Start();
            StandIn.Frame();
            Assert.Equal(1, calls);   // started twice, registered once
            timer.Pause();
            StandIn.Frames(2);
            Assert.Equal(TimerState.Paused, timer.State);
            Assert.Equal(1, calls);
            timer.Continue();
            StandIn.Frames(5);
            Assert.Equal(3, calls);   // false from func finishes it
            Assert.True(timer.IsFinished);

            Timer stopped = new Timer(d => ++calls > 0);
            stopped.Start();
            stopped.Stop();
            // Continue does not revive a stopped timer; it stays Stopped and its function never
            // runs.
            stopped.Continue();
            StandIn.Frame();
            Assert.Equal(3, calls);
            Assert.Equal(TimerState.Stopped, stopped.State);
        }

        [Fact]
        public void TimeScaleAndStateComeThroughTheHierarchy()
        {
            float delta = 0;
            // A parent with no function only supplies a time scale and a state to its children.
            Timer parent = new Timer(null);
            Timer child = parent.Create(d => { delta = d; return true; });
            parent.TimeScale = 0.5f;
            child.TimeScale = 3f;
            // The scales multiply down the hierarchy: 0.5 × 3 = 1.5.
            Assert.Equal(1.5f, child.TimeScaleInHierarchy);
            child.Start();
            StandIn.Frame(0.1f);
            // A 0.1 s frame scaled by 1.5 gives 0.15, compared to four decimal places.
            Assert.Equal(0.15f, delta, 4);

            parent.Pause();
            // The child was never paused itself, but it reports Paused through its parent and
            // receives no delta.
            Assert.Equal(TimerState.Paused, child.StateInHierarchy);
            delta = 0;
            StandIn.Frame(0.1f);
            Assert.Equal(0, delta);

            // A new parent drops the old pause and the 0.5 scale, leaving only the child's own 3.
            child.Parent = new Timer(null);
            Assert.Equal(TimerState.Running, child.StateInHierarchy);
            Assert.Equal(3f, child.TimeScaleInHierarchy);

            Time.timeScale = 0.5f;
            child.UnscaleTime = true;
            StandIn.Frame(0.1f);
            Time.timeScale = 1f;
            // With UnscaleTime the 0.5 Time.timeScale is ignored: 0.1 × 3 = 0.3 rather than 0.15.
            // The scale is reset before the assert so later tests see 1.
            Assert.Equal(0.3f, delta, 4);
        }

        [Fact]
        public void HigherPriorityRunsFirstAndEachModeInItsOwnPass()
        {
            List<string> order = new List<string>();
            new Timer(d => { order.Add("low"); return true; }, priority: 1).Start();
            new Timer(d => { order.Add("high"); return true; }, priority: 3).Start();
            new Timer(d => { order.Add("late"); return true; }, TimerUpdateMode.LateUpdate).Start();
            new Timer(d => { order.Add("fixed " + d); return true; }, TimerUpdateMode.FixedUpdate).Start();
            StandIn.Frame(0.03f);
            // A 0.03 s frame can hold one or two 0.02 s fixed steps, and they all run before the
            // Update pass.
            int steps = order.FindAll(o => o == "fixed 0.02").Count;
            Assert.InRange(steps, 1, 2);
            // In the Update pass priority 3 runs before priority 1, and the LateUpdate timer runs
            // after both.
            Assert.Equal(new[] { "high", "low", "late" }, order.GetRange(steps, order.Count - steps));
        }

        /// <summary>
        /// Shared by both behaviour classes to record call order, and cleared at the start of the
        /// test that reads it.
        /// </summary>
        static readonly List<string> ran = new List<string>();

        class Plain : TimerBehaviour
        {
            /// <summary>
            /// A private method with this name is enough; there is no override.
            /// </summary>
            bool OnTimerUpdate(float delta)
            {
                ran.Add("plain");
                return true;
            }
        }

        /// <summary>
        /// Priority 5 puts the ticker's update ahead of the plain behaviour's within the same
        /// frame.
        /// </summary>
        [TimerPriority(5)]
        class Ticker : TimerBehaviour
        {
            public int updates;
            public int lates;

            bool OnTimerUpdate(float delta)
            {
                ran.Add("ticker");
                updates++;
                return true;
            }

            bool OnTimerLateUpdate(float delta)
            {
                lates++;
                // The late timer's function returns false on its second call, so lates stops at 2.
                return lates < 2;
            }
        }

        [Fact]
        public void TimerBehaviourRunsItsTimersAndPausesWhileDisabled()
        {
            ran.Clear();
            new GameObject("plain").AddComponent<Plain>();
            Ticker ticker = new GameObject("ticker").AddComponent<Ticker>();
            // With no fixed-update method, no FixedUpdateTimer is created.
            Assert.Null(ticker.FixedUpdateTimer);
            StandIn.Frame();
            Assert.Equal(new[] { "ticker", "plain" }, ran);
            StandIn.Frames(2);
            Assert.Equal(3, ticker.updates);
            Assert.Equal(2, ticker.lates);

            ticker.gameObject.SetActive(false);
            // Deactivating the object pauses its update timer, and reactivating it lets it run
            // again on the next frame.
            Assert.Equal(TimerState.Paused, ticker.UpdateTimer.State);
            ticker.gameObject.SetActive(true);
            StandIn.Frame();
            Assert.Equal(4, ticker.updates);

            Object.DestroyImmediate(ticker.gameObject);
            StandIn.Frames(2);
            // After the behaviour is destroyed its timers no longer run, so the count stays at 4.
            Assert.Equal(4, ticker.updates);
        }
    }
}
