using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace EllaBex.AwaitHelpers
{
    /// <summary>
    /// Awaiting it continues after the next frame.
    /// </summary>
    public class WaitForNextFrame
    {
    }

    /// <summary>
    /// Runs the coroutines behind awaited instructions.
    /// </summary>
    public class AsyncCoroutineRunner : TeldeVik.Helpers.SingletonGameObject<AsyncCoroutineRunner>
    {
    }

    public static class SyncContextUtil
    {
        public static int UnityThreadId { get; private set; }

        public static SynchronizationContext UnitySynchronizationContext { get; private set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Install()
        {
            UnitySynchronizationContext = SynchronizationContext.Current;
            UnityThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static bool IsOnUnityThread => Thread.CurrentThread.ManagedThreadId == UnityThreadId;

        /// <summary>
        /// Runs the action now on the main thread, else posts it there.
        /// </summary>
        public static void RunOnUnityScheduler(Action action)
        {
            if (IsOnUnityThread)
            {
                action();
            }
            else
            {
                UnitySynchronizationContext.Post(_ => action(), null);
            }
        }
    }

    /// <summary>
    /// A coroutine to await: it yields Instruction, calls OnCompleted, and a subclass completes it
    /// with CompleteTask.
    /// </summary>
    public abstract class AwaitableCoroutine<T> : System.Runtime.CompilerServices.INotifyCompletion
    {
        private readonly InstructionAwaiter<object> awaiter = new InstructionAwaiter<object>();

        protected T Instruction { get; set; }

        public bool IsCompleted => awaiter.IsCompleted;

        public AwaitableCoroutine<T> GetAwaiter() => this;

        public object GetResult() => awaiter.GetResult();

        public void OnCompleted(Action continuation) => awaiter.OnCompleted(continuation);

        internal void Start()
        {
            AwaitExtensions.StartOnMainThread(Run());
        }

        private IEnumerator Run()
        {
            yield return Instruction;
            OnCompleted();
        }

        protected virtual void OnCompleted()
        {
        }

        protected void CompleteTask(object result)
        {
            awaiter.Complete(result, null);
        }
    }

    public static class AwaitableExtensions
    {
        /// <summary>
        /// Awaits the coroutine; once the token is cancelled it stops and the await throws
        /// OperationCanceledException.
        /// </summary>
        public static InstructionAwaiter<object> ConfigureAwait(IEnumerator coroutine, CancellationToken token)
        {
            return AwaitExtensions.Run(coroutine, token);
        }
    }

    public static class CoroutineAwaiter
    {
        /// <summary>
        /// Awaiting it continues on the main thread. The runner is not needed: the shared one runs it.
        /// </summary>
        public static WaitForMainThreadCoroutine WaitForMainThread(MonoBehaviour runner)
        {
            return new global::WaitForMainThread().GetAwaiter();
        }
    }

    public static class AwaitHelper
    {
        /// <summary>
        /// Runs the action, then again every intervalMs, until the token is cancelled.
        /// </summary>
        public static async Task ExecuteRepeating(Action action, int intervalMs, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    action();
                    await Task.Delay(intervalMs, token);
                }
            }
            catch (TaskCanceledException)
            {
            }
        }
    }
}
