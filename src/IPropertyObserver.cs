/*
 * Contract for reading a property by name, and for adding or removing change listeners per name
 * that receive the name and the new value.
 */
using System;

namespace Jalledex
{
    public interface IPropertyObserver
    {
        object GetPropertyValue(string name);
        void AddPropertyChangedListener(string name, Action<string, object> listener);
        void RemovePropertyChangedListener(string name, Action<string, object> listener);
    }
}
