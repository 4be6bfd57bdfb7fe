/*
 * Base for property observers: it reads a named member of the owner object by reflection and
 * leaves listener registration to subclasses. A field is looked for before a property, public or
 * not, and a name matching neither yields null.
 */
using System;

namespace Jalledex
{
    public abstract class AbstractPropertyObserver : IPropertyObserver
    {
        protected object propOwner;

        public AbstractPropertyObserver(object propOwner)
        {
            this.propOwner = propOwner;
        }

        public virtual object GetPropertyValue(string name)
        {
            var propInfo = propOwner.GetType();
            var field = propInfo.GetField(name, MemberAccessorPool.InstanceFlags);
            if (field != null)
            {
                return field.GetValue(propOwner);
            }

            var property = propInfo.GetProperty(name, MemberAccessorPool.InstanceFlags);
            if (property != null)
            {
                return property.GetValue(propOwner, null);
            }

            // Null comes back both for a missing member and for a member whose value is null, so
            // callers can't tell the two apart.
            return null;
        }

        public abstract void AddPropertyChangedListener(string name, Action<string, object> listener);

        public abstract void RemovePropertyChangedListener(string name, Action<string, object> listener);
    }
}
