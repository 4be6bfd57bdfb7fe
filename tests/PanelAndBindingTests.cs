/*
 * Tests UIPanelManager, which opens panels from prefabs registered in StandIn.ResourceAssets, and
 * the property bindings made with BaseBind, PropObserver and PropBinder. The Panel component
 * records every lifecycle call in its events list, so each test can assert the order of opening,
 * clicks, pause, resume, close and activation. Open failures show up only as log entries. The
 * constructor restarts the harness so that every test starts from an empty scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Jalledex.Tests
{
    public class PanelAndBindingTests
    {
        public PanelAndBindingTests()
        {
            Harness.Restart();
        }

        class Panel : MonoBehaviour, IUIBehaviour
        {
            public List<string> events = new List<string>();
            public string handlerName = "ok";

            public UIPanelItem item { get; set; }

            public IEnumerator OnOpened()
            {
                events.Add("opened");
                // The yield splits OnOpened across two frames, so "opened later" appears only
                // after a further frame.
                yield return null;
                events.Add("opened later");
            }

            public Dictionary<string, EventTrigger.PointerHandler> GetClickedHandlers()
            {
                // Handlers are keyed by child name; handlerName chooses which child the panel
                // claims, and the handler records the clicked object's name.
                return new Dictionary<string, EventTrigger.PointerHandler> { { handlerName, go => events.Add("clicked " + go.name) } };
            }

            public void OnClosed() { events.Add("closed"); }
            public void OnPaused() { events.Add("paused"); }
            public void OnResumed() { events.Add("resumed"); }
            public void OnActive(bool isActive) { events.Add("active " + isActive); }
        }

        /// <summary>
        /// Builds the hierarchy prefab/frame/ok and registers it under the path without an
        /// extension, while Open is given the path with ".prefab" added.
        /// </summary>
        static GameObject PanelPrefab(string path, string handlerName)
        {
            GameObject prefab = StandIn.Prefab(path);
            prefab.AddComponent<Panel>().handlerName = handlerName;
            GameObject frame = new GameObject("frame");
            frame.transform.SetParent(prefab.transform);
            new GameObject("ok").transform.SetParent(frame.transform);
            StandIn.ResourceAssets[path] = prefab;
            return prefab;
        }

        static Panel Open(string path)
        {
            UIPanelItem item = UIPanelManager.Instance.Open(path + ".prefab");
            // Loading takes effect on a later frame; item.gameObject stays null until then, and
            // ten frames are allowed for it.
            Assert.True(Harness.RunUntil(() => item.gameObject != null, 10));
            return item.gameObject.GetComponent<Panel>();
        }

        [Fact]
        public void PanelsOpenOnALaterFrameTakeClicksAndStack()
        {
            PanelPrefab("ui/main", "ok");
            PanelPrefab("ui/dialog", "ok");
            Panel main = Open("ui/main");
            // Opened panels are parented under an object named UIRoot.
            Assert.Equal("UIRoot", main.transform.parent.name);
            Assert.Same(main, main.item.behaviour);
            Assert.Equal("ui/main.prefab", main.item.path);
            StandIn.Frame();
            Assert.Equal(new[] { "opened", "opened later" }, main.events);

            // The "ok" object sits two levels down, inside "frame", yet it still receives the
            // handler registered under its name.
            StandIn.Click(main.transform.GetChild(0).GetChild(0).gameObject);
            Assert.Equal("clicked ok", main.events[2]);

            Panel dialog = Open("ui/dialog");
            // Opening a second panel pauses the one already open.
            Assert.Equal("paused", main.events[3]);
            // Close calls OnClosed and resumes the panel below at once; the closed panel's object
            // is gone by the next frame.
            UIPanelManager.Instance.Close(dialog.item);
            Assert.Contains("closed", dialog.events);
            Assert.Equal("resumed", main.events[4]);
            StandIn.Frame();
            Assert.True(dialog == null);

            // SetActive both deactivates the object and calls OnActive with the new state.
            UIPanelManager.Instance.SetActive(main.item, false);
            Assert.False(main.gameObject.activeInHierarchy);
            Assert.Equal("active False", main.events[5]);
        }

        [Fact]
        public void BrokenPanelsAreLoggedAndLeaveOpenPanelsAlone()
        {
            PanelPrefab("ui/main", "ok");
            // The handler name "missing" matches no child, which leads to the warning checked
            // below.
            PanelPrefab("ui/odd", "missing");
            // This prefab has no Panel component, and the "ui/none" path has no resource at all;
            // both opens fail.
            StandIn.ResourceAssets["ui/bare"] = StandIn.Prefab("bare");
            Panel main = Open("ui/main");

            UIPanelManager.Instance.Open("ui/none.prefab");
            UIPanelManager.Instance.Open("ui/bare.prefab");
            StandIn.Frames(3);
            Assert.True(Harness.Logged(LogType.Error, "Open panel ui/none.prefab failed"));
            Assert.True(Harness.Logged(LogType.Error, "Open panel ui/bare.prefab failed"));
            // Failed opens never pause the panel that is already open.
            Assert.DoesNotContain("paused", main.events);

            Panel odd = Open("ui/odd");
            Assert.True(Harness.Logged(LogType.Warning, "Panel ui/odd.prefab has no child missing"));
            UIPanelManager.Instance.Close(odd.item);
            // The only extra events on main are the pause and resume caused by the odd panel,
            // which opened in spite of its warning.
            Assert.Equal(new[] { "opened", "opened later", "paused", "resumed" }, main.events);
        }

        class HpBind : BaseBind
        {
            public List<string> seen = new List<string>();

            /// <summary>
            /// Each report is recorded as "key=value" so the tests can compare the sequence.
            /// </summary>
            protected override void OnValueChanged(object key, object newValue)
            {
                seen.Add(key + "=" + newValue);
            }
        }

        class Hero
        {
            public int hp = 10;
            public string Title { get; set; } = "squire";
        }

        [Fact]
        public void BoundComponentFollowsItsPropertyUntilDestroyed()
        {
            PropObserver observer = new PropObserver(new Hero());
            HpBind bind = new GameObject("hp").AddComponent<HpBind>();
            // Bind returns the component itself and at once reports the current value, 10, read
            // from the Hero object.
            Assert.Same(bind, bind.Bind(observer, "hp"));
            observer.NotifyPropChanged("hp", 7);
            // The Title change is ignored while the component is bound to hp.
            observer.NotifyPropChanged("Title", "knight");
            bind.enabled = false;
            bind.enabled = true;
            // Disabling and re-enabling keeps the binding and does not report the value again;
            // only the new 5 is added.
            observer.NotifyPropChanged("hp", 5);
            Assert.Equal(new[] { "hp=10", "hp=7", "hp=5" }, bind.seen);

            // Rebinding drops hp and reports "squire" from the Hero object, not the "knight" that
            // was only notified.
            bind.Bind(observer, "Title");
            observer.NotifyPropChanged("hp", 1);
            observer.NotifyPropChanged("Title", "lord");
            Assert.Equal(new[] { "hp=10", "hp=7", "hp=5", "Title=squire", "Title=lord" }, bind.seen);

            // Destroying the object ends the binding, so the next Title change is not recorded.
            Object.DestroyImmediate(bind.gameObject);
            observer.NotifyPropChanged("Title", "king");
            Assert.Equal(5, bind.seen.Count);

            GameObject other = new GameObject("other");
            int calls = 0;
            // The single call is the initial report made at bind time; once the target object is
            // destroyed, changes no longer reach the callback.
            new PropBinder(this).Bind(other, observer, "Title", (key, value) => calls++);
            Object.DestroyImmediate(other);
            observer.NotifyPropChanged("Title", "emperor");
            Assert.Equal(1, calls);

            HpBind plain = new GameObject("plain").AddComponent<HpBind>();
            // A plain Hero is not an IPropertyObserver, so Bind logs an error and reports nothing.
            plain.Bind(new Hero(), "hp");
            Assert.Empty(plain.seen);
            Assert.True(Harness.Logged(LogType.Error, "is not an IPropertyObserver"));
        }
    }
}
