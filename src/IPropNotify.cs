/*
 * Contract for an object that reports a property's new value by name.
 */
namespace Jalledex
{
    public interface IPropNotify
    {
        void NotifyPropChanged(string name, object value);
    }
}
