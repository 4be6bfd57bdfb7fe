/*
 * Callbacks a UI panel provides: a coroutine run on open, handlers for close, pause, resume and
 * active changes, and click handlers keyed by string.
 */
using System.Collections;
using System.Collections.Generic;
namespace Jalledex
{
    /// <summary>
    /// UI需实现的接口，
    /// </summary>
    public interface IUIBehaviour
    {
        UIPanelItem item { get; set; }
        //open界面时调用
        IEnumerator OnOpened();
        //当点击或按钮时执行的方法
        Dictionary<string, EventTrigger.PointerHandler> GetClickedHandlers();
        //关闭界面时执行的方法
        void OnClosed();
        //暂时关闭时执行的方法
        void OnPaused();
        //恢复时执行的方法
        void OnResumed();
        //设置活动状态时执行的方法
        void OnActive(bool isActive);
    }
}
