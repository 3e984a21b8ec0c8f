/*
 * Wraps a WaitForMainThread instruction in an awaitable coroutine whose task completes, with null,
 * through the Unity scheduler once the coroutine finishes.
 */
using UnityEngine;

namespace EllaBex.AwaitHelpers
{
    public class WaitForMainThreadCoroutine : AwaitableCoroutine<WaitForMainThread>
    {
        public WaitForMainThreadCoroutine()
        {
            Instruction = new WaitForMainThread();
        }

        protected override void OnCompleted()
        {
            base.OnCompleted();
            SyncContextUtil.RunOnUnityScheduler(() => CompleteTask(null));
        }
    }
}
