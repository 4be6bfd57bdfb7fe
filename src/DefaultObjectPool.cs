/*
 * Pool singleton for any Unity Object, with BasePool's behaviour unchanged.
 */
namespace Jalledex
{
    using UnityEngine;

    public class DefaultObjectPool : BasePool<DefaultObjectPool, Object>
    {
    }
}
