/*
 * Makes delegates of DelegateType for methods, caching those for static methods; instance
 * delegates are made on each call because they bind a target. A null method, or an instance method
 * with no target, yields the default value.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Jalledex
{
    public static class MethodDelegatePool<DelegateType>
    {
        private static Dictionary<MethodInfo, DelegateType> methodDelMap = new Dictionary<MethodInfo, DelegateType>();

        /// <summary> Create method delegate from method info </summary>
        public static DelegateType Create(MethodInfo method, object instance = null)
        {
            DelegateType deleType = default(DelegateType);
            if (method == null) return deleType;
            if (method.IsStatic)
            {
                if (!methodDelMap.TryGetValue(method, out deleType))
                {
                    // The cast goes through object because DelegateType has no Delegate
                    // constraint; CreateDelegate throws when the signatures don't match, and then
                    // nothing is cached.
                    deleType = (DelegateType)(object)System.Delegate.CreateDelegate(typeof(DelegateType), null, method);
                    methodDelMap[method] = deleType;
                }
            }
            else if (instance != null)
            {
                return (DelegateType)(object)System.Delegate.CreateDelegate(typeof(DelegateType), instance, method);
            }
            return deleType;
        }
    }
}
