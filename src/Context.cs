using System;
using UnityEngine;
using System.Collections.Generic;

namespace Jalledex
{
    /// <summary>
    /// 行为树执行上下文（用于传递的值的集合）
    /// </summary>
    /// <remarks>Context不是线程安全的，一次只能被一个行为执行过程使用</remarks>
    public struct Context
    {
        /// <summary>
        /// 对象值列表
        /// </summary>
        public List<UnityEngine.Object> objectList;
        /// <summary>
        /// 动画曲线列表
        /// </summary>
        public List<AnimationCurve> curveList;
        /// <summary>
        /// 最初始的配置数据
        /// </summary>
        public List<byte[]> customList;
    }
}
