/*
 * Tests the engine's helper utilities: SyncHelp's hand-off of work to the main thread, coroutines
 * that wait on WaitYieldCondition, reflection-based member accessors and cached delegates, weak
 * collections, child-transform search, PlayAndWaitAnimator, and Native's string and Java calls.
 * Each test starts from a restarted engine and advances time with StandIn frames, using fixed
 * frame lengths where timing matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Jalledex.Tests
{
    public class HelperTests
    {
        public HelperTests()
        {
            Harness.Restart();
        }

        [Fact]
        public void SyncHelpRunsWorkFromAnotherThreadOnTheNextFrame()
        {
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            int ranOn = 0;
            Thread worker = new Thread(() => SyncHelp.Instance.Run(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            worker.Start();
            // The worker has finished, but Run only queues the action, so it has not run yet.
            worker.Join();
            Assert.Equal(0, ranOn);
            // One frame runs the queued action on the test's own thread.
            StandIn.Frame();
            Assert.Equal(mainThread, ranOn);

            // One queued during the batch runs later; a throwing one runs once and blocks none.
            List<string> ran = new List<string>();
            // The inner action is queued while the batch is running, so it waits for a later frame
            // and lands last in the order asserted below.
            SyncHelp.Instance.Run(() => { ran.Add("outer"); SyncHelp.Instance.Run(() => ran.Add("inner")); });
            SyncHelp.Instance.Run(() => { ran.Add("thrower"); throw new InvalidOperationException(); });
            SyncHelp.Instance.Run(() => ran.Add("after"));
            // Three frames leave room for the batch and for the action queued during it.
            StandIn.Frames(3);
            Assert.Equal(new[] { "outer", "thrower", "after", "inner" }, ran);
        }

        /// <summary>
        /// StartCoroutine runs the body up to its first yield, so "start" is logged at once.
        /// </summary>
        IEnumerator WaitFor(Func<bool> condition, List<string> log)
        {
            log.Add("start");
            yield return new WaitYieldCondition(condition);
            log.Add("end");
        }

        [Fact]
        public void CoroutinesWaitOnConditionsAndAThrowingConditionEndsTheWait()
        {
            bool open = false;
            List<string> log = new List<string>();
            // WaitYieldCondition keeps waiting while its condition returns true, so "!open" holds
            // the coroutine until open is set.
            Engine.Instance.StartCoroutine(WaitFor(() => !open, log));
            Assert.Equal(new[] { "start" }, log);
            StandIn.Frames(3);
            Assert.Single(log);
            open = true;
            StandIn.Frames(2);
            Assert.Equal(new[] { "start", "end" }, log);

            log.Clear();
            // This overload takes a function that builds the iterator. A condition that throws
            // logs "WaitYieldCondition Exception" and ends the wait, so "end" is still logged.
            Engine.Instance.StartCoroutine(() => WaitFor(() => { throw new InvalidOperationException("broken"); }, log));
            StandIn.Frames(2);
            Assert.Equal(new[] { "start", "end" }, log);
            Assert.True(Harness.Logged(LogType.Error, "WaitYieldCondition Exception"));
            // A null enumerator starts nothing and returns null.
            Assert.Null(Engine.Instance.StartCoroutine((IEnumerator)null));
        }

        /// <summary>
        /// Point has a public field and a private field behind a property, so accessors are tested
        /// on a value type.
        /// </summary>
        struct Point
        {
            public int x;
            int y;
            public int Y { get { return y; } set { y = value; } }
        }

        /// <summary>
        /// Owner mixes public and private fields, a get-only property, a private auto-property, and
        /// a static and an instance method.
        /// </summary>
        class Owner
        {
            public string label = "a";
            private int secret = 1;
            public int Secret { get { return secret; } }
            private float Hidden { get; set; }
            public static int Twice(int v) { return v * 2; }
            public int Plus(int v) { return v + secret; }
        }

        [Fact]
        public void MemberAccessorsReadAndWriteFieldsAndProperties()
        {
            // GetAccessors maps member names, including private fields and properties, to
            // accessors. The result is cached per type, which is why the second call returns the
            // same dictionary.
            Dictionary<string, MemberAccessor> members = MemberAccessorPool.Instance.GetAccessors(typeof(Owner), MemberAccessorPool.InstanceFlags);
            Assert.Same(members, MemberAccessorPool.Instance.GetAccessors(typeof(Owner), MemberAccessorPool.InstanceFlags));
            Owner owner = new Owner();
            members["label"].SetValue(owner, "b");
            members["secret"].SetValue(owner, 5);
            // The private auto-property is reached by its name, and its accessor is a
            // PropertyMember.
            members["Hidden"].SetValue(owner, 2.5f);
            Assert.Equal("b", owner.label);
            Assert.Equal(5, members["Secret"].GetValue(owner));
            Assert.Equal(2.5f, members["Hidden"].GetValue(owner));
            Assert.IsType<MemberAccessor.PropertyMember>(members["Hidden"]);
            Assert.Equal(typeof(string), members["label"].MemberType);
            // Setting a property that has only a getter throws.
            Assert.ThrowsAny<Exception>(() => members["Secret"].SetValue(owner, 1));

            // The struct is boxed once and that box is reused, so SetValue changes the object this
            // variable holds. Passing an unboxed Point would box a new copy on each call.
            object point = new Point();
            Dictionary<string, MemberAccessor> fields = MemberAccessorPool.Instance.GetAccessors(typeof(Point), MemberAccessorPool.InstanceFlags);
            fields["x"].SetValue(point, 3);
            fields["Y"].SetValue(point, 4);
            Assert.Equal(3, ((Point)point).x);
            Assert.Equal(4, fields["Y"].GetValue(point));

            // Create returns null for a method, because it only covers fields and properties.
            Assert.Null(MemberAccessor.Create(typeof(Owner).GetMethod("Plus")));
        }

        [Fact]
        public void MethodDelegatesAndFieldAttributesAreMade()
        {
            Func<int, int> twice = MethodDelegatePool<Func<int, int>>.Create(typeof(Owner).GetMethod("Twice"));
            Assert.Equal(8, twice(4));
            // Delegates are cached per method, so a second Create returns the same instance.
            Assert.Same(twice, MethodDelegatePool<Func<int, int>>.Create(typeof(Owner).GetMethod("Twice")));
            MethodInfo plus = typeof(Owner).GetMethod("Plus");
            // The instance method is bound to a new Owner, so 4 plus its secret of 1 gives 5.
            Assert.Equal(5, MethodDelegatePool<Func<int, int>>.Create(plus, new Owner())(4));
            // An instance method with no target yields null.
            Assert.Null(MethodDelegatePool<Func<int, int>>.Create(plus));

            // The attribute lookup finds SerializeAttribute on JsonTests.Item's "count" field and
            // nothing on "skipped".
            Assert.NotNull(FieldAttributePool<SerializeAttribute>.GetCustomAttribute(typeof(JsonTests.Item).GetField("count")));
            Assert.Null(FieldAttributePool<SerializeAttribute>.GetCustomAttribute(typeof(JsonTests.Item).GetField("skipped")));
        }

        [Fact]
        public void WeakCollectionsLetGoOfCollectedValues()
        {
            WeakDictionary<string, object> dict = new WeakDictionary<string, object>();
            WeakList<object> list = new WeakList<object>();
            object kept = new object();
            // Fill creates the unreferenced objects in a separate method, so no local in this
            // method keeps them alive through GC.Collect.
            Fill(dict, list, kept);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.Same(kept, dict["kept"]);
            // A collected value reads as null, but its key stays, so TryGetValue still returns
            // true.
            Assert.Null(dict["lost"]);
            object value;
            Assert.True(dict.TryGetValue("lost", out value));
            Assert.Null(value);
            dict.Add("kept", new object());
            Assert.True(Harness.Logged(LogType.Error, "key exists"));
            dict["lost"] = kept;
            Assert.Same(kept, dict["lost"]);
            dict["kept"] = list;
            Assert.Same(list, dict["kept"]);

            // The list keeps its count of 2 after collection, and the collected slot reads null.
            Assert.Equal(2, list.Count);
            Assert.Same(kept, list[0]);
            Assert.Null(list[1]);
            list[1] = kept;
            Assert.Same(kept, list[1]);
            // Keeps kept alive to this point, so the earlier Same checks cannot see it collected.
            GC.KeepAlive(kept);
        }

        static void Fill(WeakDictionary<string, object> dict, WeakList<object> list, object kept)
        {
            dict.Add("kept", kept);
            dict.Add("lost", new object());
            list.Add(kept);
            list.Add(new object());
        }

        [Fact]
        public void SearchChildTransformFindsTheNearestMatch()
        {
            // The tree is root > a > target, with b as a second child of root.
            GameObject root = new GameObject("root");
            GameObject a = new GameObject("a");
            GameObject deep = new GameObject("target");
            GameObject near = new GameObject("b");
            a.transform.SetParent(root.transform);
            deep.transform.SetParent(a.transform);
            near.transform.SetParent(root.transform);
            AudioSource source = deep.AddComponent<AudioSource>();

            Assert.Same(deep.transform, SearchChildTransform.SearchInChildren(root.transform, SearchChildTransform.CreateSearchChildTransfomDelegate("target")));
            Assert.Null(SearchChildTransform.SearchInChildren(root.transform, SearchChildTransform.CreateSearchChildTransfomDelegate("none")));
            // The generic search returns the AudioSource component from the matching child, not
            // its transform.
            Assert.Same(source, SearchChildTransform.SearchInChildren<AudioSource>(root.transform, SearchChildTransform.SearchComponent));
        }

        [Fact]
        public void PlayAndWaitAnimatorReportsAStateThatEndsOrIsLeft()
        {
            GameObject go = new GameObject("hero");
            Animator animator = go.AddComponent<Animator>();
            // Attack is 0.5 seconds long and Idle is 1 second long.
            StandIn.AddState(animator, "Attack", 0.5f, false);
            StandIn.AddState(animator, "Idle", 1f, true);
            PlayAndWaitAnimator waiter = go.AddComponent<PlayAndWaitAnimator>();
            int ends = 0;
            waiter.AddEndHandler(() => ends++);

            animator.Play("Attack");
            waiter.Wait(0, "Attack");
            // 20 frames of 0.02 seconds come to 0.4 seconds, which is short of Attack's 0.5. The
            // next 10 frames reach 0.6 seconds, and the end is reported once.
            StandIn.Frames(20, 0.02f);
            Assert.Equal(0, ends);
            StandIn.Frames(10, 0.02f);
            Assert.Equal(1, ends);

            animator.Play("Idle");
            waiter.Wait(0, "Idle");
            // 2 seconds in Idle, twice its length, bring no end report. Leaving Idle for Attack
            // reports one on the next frame.
            StandIn.Frames(100, 0.02f);
            Assert.Equal(1, ends);
            animator.Play("Attack");
            StandIn.Frame();
            Assert.Equal(2, ends);
        }

        [Fact]
        public void NativeReadsStringsAndCallsJavaOnlyWhenTheClassExists()
        {
            // Each of the two Chinese characters takes three bytes in UTF-8, so a length of 3
            // reads only the first.
            IntPtr text = Marshal.StringToCoTaskMemUTF8("网络 ok");
            Assert.Equal("网络 ok", Native.PtrToString(text));
            Assert.Equal("网", Native.PtrToString(text, 3));
            Marshal.FreeCoTaskMem(text);
            // A null pointer gives an empty string.
            Assert.Equal("", Native.PtrToString(IntPtr.Zero));

            // With no Java class registered, GetNetworkType returns null and logs the missing
            // class.
            Assert.Null(Native.GetNetworkType());
            Assert.True(Harness.Logged(LogType.Error, "Can't find java class: com/jalledex/KNative"));

            StandIn.JavaClasses[Native.NativeJavaClassName] = new Dictionary<string, Func<object[], object>>
            {
                { "getNetworkType", args => "WIFI" },
                { "getString", args => "key:" + args[0] },
                { "getApkPath", args => "/data/app.apk" },
            };
            Assert.Equal("WIFI", Native.GetNetworkType());
            // GetPluginClassName asks getString for the "SdkClassName" key, as the echoed argument
            // shows.
            Assert.Equal("key:SdkClassName", Native.GetPluginClassName());
            Assert.Equal("/data/app.apk", Native.GetExePath());
        }
    }
}
