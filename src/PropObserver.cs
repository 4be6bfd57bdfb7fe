/*
 * Keeps one multicast delegate per property name: adding combines the listener into that name's
 * delegate, removing takes out its last matching instance, and NotifyPropChanged calls what
 * remains with the name and new value. A name with no listeners, or whose listeners were all
 * removed and so left null, is not notified.
 */
using System;
using System.Collections.Generic;

namespace Jalledex
{
    /// <summary>
    /// Observes an object's fields and properties: listeners are kept per property name, and
    /// NotifyPropChanged calls those of that name.
    /// </summary>
    public class PropObserver : AbstractPropertyObserver, IPropNotify
    {
        Dictionary<string, Action<string, object>> listeners = new Dictionary<string, Action<string, object>>();

        public PropObserver(object propOwner) : base(propOwner)
        {
        }

        public override void AddPropertyChangedListener(string name, Action<string, object> listener)
        {
            Action<string, object> current;
            listeners.TryGetValue(name, out current);
            // TryGetValue leaves current null for a new name, and null plus a delegate is just
            // that delegate.
            listeners[name] = current + listener;
        }

        public override void RemovePropertyChangedListener(string name, Action<string, object> listener)
        {
            Action<string, object> current;
            if (listeners.TryGetValue(name, out current))
            {
                listeners[name] = current - listener;
            }
        }

        public void NotifyPropChanged(string name, object value)
        {
            Action<string, object> current;
            if (listeners.TryGetValue(name, out current) && current != null)
            {
                current(name, value);
            }
        }
    }
}
