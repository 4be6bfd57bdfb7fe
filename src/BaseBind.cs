/*
 * Unity component that passes its lifecycle events to a PropBinder made in the constructor and,
 * once bound to a member of another object, hears that member's changes through OnValueChanged.
 * Subclasses get the binder's property name as the key, not the key the binder sent.
 */
using UnityEngine;
using System.Reflection;

namespace Jalledex
{
    public class BaseBind : MonoBehaviour
    {
        public PropBinder Binder
        {
            get;
            private set;
        }

        public BaseBind()
        {
            Binder = new PropBinder(this);
        }

        protected virtual void OnDestroy()
        {
            Binder.OnDestroy();
        }

        protected virtual void OnEnable()
        {
            Binder.OnEnable();
        }

        internal virtual void OnValueChanged_(object key, object newValue)
        {
            OnValueChanged(Binder.GetPropName(), newValue);
        }

        protected internal virtual void OnValueChanged(object key, object newValue)
        {

        }

        public virtual BaseBind Bind(object obj, string propName)
        {
            Binder.Bind(
                this.gameObject,
                obj,
                propName,
                OnValueChanged_
                );
            // Returning this lets Bind be chained after construction.
            return this;
        }
    }
}
