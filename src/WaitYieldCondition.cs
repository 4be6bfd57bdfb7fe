/*
 * Coroutine wait object whose MoveNext returns the condition's result, so a coroutine yielding it
 * keeps waiting while the condition is true and resumes once it turns false. A null condition, or
 * one that throws, ends the wait at once, and the exception is logged.
 */
using System;
using System.Collections;

namespace Jalledex
{
    /// <summary>
    /// 自定义协程条件
    /// </summary>
    public class WaitYieldCondition : IEnumerator
    {
        private Func<bool> conditionFunc;

        public WaitYieldCondition(Func<bool> conditionFunc)
        {
            this.conditionFunc = conditionFunc;
        }

        public object Current
        {
            get
            {
                return null;
            }
        }

        public bool MoveNext()
        {
            if (conditionFunc == null)
            {
                return false;
            }
            try
            {
                return conditionFunc();
            }
            catch (Exception e)
            {
                Debugger.Error("WaitYieldCondition Exception: {0}", e.ToString());
                return false;
            }
        }

        public void Reset()
        {

        }

    }
}
