using UnityEngine;

namespace Jalledex
{
    /// <summary>
    /// 更新列表项
    /// </summary>
    /// <param name="item">列表项</param>
    /// <param name="index">索引</param>
    public delegate void UpdateListItem(GameObject item, int index);
}
