/*
 * Keeps one property-change listener on an IPropertyObserver. Bind moves the listener to a new
 * property and pushes that property's current value to the handler. OnEnable adds the listener
 * again only if it isn't already added. OnDestroy, or the first change that arrives after the
 * GameObject is gone, removes it.
 */
using System;
using UnityEngine;

namespace Jalledex
{
    /// <summary>
    /// Listens to one property of an IPropertyObserver for a binder such as BaseBind, and stops
    /// once the bound GameObject is destroyed.
    /// </summary>
    public class PropBinder
    {
        object binder;
        GameObject go;
        IPropertyObserver observer;
        string propName;
        Action<string, object> handler;
        Action<string, object> listener;
        bool registered;

        public PropBinder(object binder)
        {
            this.binder = binder;
            // The delegate is made once, so the instance that was added is the same one later
            // removed.
            listener = OnPropChanged;
        }

        /// <summary>
        /// Moves the listener to the new property and hands its current value to the handler at once.
        /// </summary>
        public void Bind(GameObject go, object propOwner, string propName, Action<string, object> handler)
        {
            // The previous listener goes first, even when the new owner turns out not to be an
            // observer.
            Unregister();
            IPropertyObserver observer = propOwner as IPropertyObserver;
            if (observer == null)
            {
                Debugger.Error("{0} can't bind {1}: {2} is not an IPropertyObserver", binder, propName, propOwner);
                return;
            }
            this.go = go;
            this.observer = observer;
            this.propName = propName;
            this.handler = handler;
            Register();
            handler(propName, observer.GetPropertyValue(propName));
        }

        public string GetPropName()
        {
            return propName;
        }

        public void OnEnable()
        {
            // The flag keeps a repeated OnEnable from adding the same listener twice.
            if (!registered)
            {
                Register();
            }
        }

        public void OnDestroy()
        {
            Unregister();
        }

        void Register()
        {
            if (observer != null)
            {
                observer.AddPropertyChangedListener(propName, listener);
                registered = true;
            }
        }

        void Unregister()
        {
            if (registered)
            {
                observer.RemovePropertyChangedListener(propName, listener);
                registered = false;
            }
        }

        void OnPropChanged(string name, object value)
        {
            // A destroyed GameObject compares equal to null in Unity, so the binding removes
            // itself instead of calling the handler.
            if (go == null)
            {
                Unregister();
                return;
            }
            handler(name, value);
        }
    }
}
