/*
 * Lists the four kinds of Animator parameter: trigger, bool, float and int.
 */
using UnityEngine;

namespace Jalledex
{
    public enum AnimatorParamType {Trigger,Bool,Float,Int}
}
