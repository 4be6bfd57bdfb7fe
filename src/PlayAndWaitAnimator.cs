/*
 * Watches one Animator state on one layer and raises OnAnimationEnd once that state finishes. Wait
 * arms the watch, and Update then polls the current state every frame. It first waits for the
 * target state to become current, then fires when the Animator leaves it, or when a non-looping
 * state has run to normalizedTime 1 outside a transition. The finished flag starts true, so
 * nothing is polled before Wait is called.
 */
using UnityEngine;

namespace Jalledex
{
    /// <summary>
    /// 播放动画并等待结束的插件
    /// </summary>
    public class PlayAndWaitAnimator : MonoBehaviour
    {
        public delegate void AnimationEndHandler();

        protected int layerIndex;

        Animator animator;
        public int stateNameHash;
        /// <summary>
        /// True once the target state has been seen as current; the end check runs only after that.
        /// </summary>
        bool playing;

        /// <summary>
        /// 动画播发结束事件
        /// </summary>
        public event AnimationEndHandler OnAnimationEnd;

        /// <summary>
        /// 等待动画播放结束
        /// </summary>
        /// <param name="layerIndex"></param>
        /// <param name="stateName"></param>
        public void Wait(int layerIndex, string stateName)
        {

            animator = gameObject.GetComponent<Animator>();
            // Without an Animator the watch is not armed and no end event will fire.
            if (animator == null)
            {
                return;
            }

            this.layerIndex = layerIndex;

            this.stateNameHash = Animator.StringToHash(stateName);

            AnimatorStateInfo curStateInfo = animator.GetCurrentAnimatorStateInfo(layerIndex);

            // If the state is already current when Wait is called, the end check can start on the
            // next Update.
            playing = (curStateInfo.shortNameHash == this.stateNameHash);

            finished = false;
        }

        /// <summary>
        /// 添加动画播放结束监听
        /// </summary>
        /// <param name="handler"></param>
        public void AddEndHandler(AnimationEndHandler handler)
        {
            // Adding the same handler twice makes it run twice for each end.
            OnAnimationEnd += handler;
        }

        /// <summary>
        /// 移除动画播放结束监听
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveEndHandler(AnimationEndHandler handler)
        {
            OnAnimationEnd -= handler;
        }

        bool finished = true;

        void Update()
        {
            if (animator == null || finished)
            {
                return;
            }

            AnimatorStateInfo compareStateInfo = animator.GetCurrentAnimatorStateInfo(layerIndex);

            // The first frame in which the target state is seen is only recorded, so an end is
            // reported at least one frame later.
            if (compareStateInfo.shortNameHash == stateNameHash && !playing)
            {
                //标记正在播放
                playing = true;
                return;
            }
            if (playing)
            {
                // A looping state ends only when the Animator moves to another state; a one-shot
                // state also ends once it has played through and no transition is pending.
                if (compareStateInfo.shortNameHash != stateNameHash
                    || (!compareStateInfo.loop
                        && compareStateInfo.normalizedTime >= 1f    //normalizedTime >= 1f 动画当前状态有效期已结束
                        && !animator.IsInTransition(layerIndex)
                        ))
                {
                    //播放结束，直接退出
                    finished = true;

                    //通知动画播发
                    if (OnAnimationEnd != null)
                    {
                        OnAnimationEnd();
                    }
                }
            }
        }
    }
}
