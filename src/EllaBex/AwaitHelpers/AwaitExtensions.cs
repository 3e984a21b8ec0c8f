/*
 * Lets Unity yield instructions, async operations, web requests and IEnumerator coroutines be
 * awaited with async/await. Each GetAwaiter extension creates an InstructionAwaiter, wraps the
 * awaited thing in a small coroutine and starts it on the shared AsyncCoroutineRunner through
 * StartOnMainThread. When that coroutine ends it calls Complete, which stores the result or
 * exception and runs the continuation the compiler registered through OnCompleted. The gate lock
 * orders Complete against OnCompleted, so a continuation registered at the moment of completion is
 * neither lost nor run twice.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using EllaBex.AwaitHelpers;
using TeldeVik.Helpers;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Completes on Unity's main thread, where its continuation runs. An exception or a cancellation
/// of the awaited coroutine is thrown at the await.
/// </summary>
public sealed class InstructionAwaiter<T> : INotifyCompletion
{
    private readonly object gate = new object();
    private bool done;
    private T result;
    private Exception exception;
    private Action continuation;

    public bool IsCompleted => done;

    public InstructionAwaiter<T> GetAwaiter() => this;

    /// <summary>
    /// Rethrowing through ExceptionDispatchInfo keeps the stack trace of the coroutine's own
    /// exception, including an OperationCanceledException raised in Step.
    /// </summary>
    public T GetResult()
    {
        if (exception != null)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
        }
        return result;
    }

    /// <summary>
    /// If completion already happened, the continuation runs at once on the caller's thread;
    /// otherwise it is stored and Complete runs it later.
    /// </summary>
    public void OnCompleted(Action continuation)
    {
        lock (gate)
        {
            if (!done)
            {
                this.continuation = continuation;
                return;
            }
        }
        continuation();
    }

    internal void Complete(T value, Exception error)
    {
        Action next;
        lock (gate)
        {
            // Only the first Complete counts and later calls are ignored, so the result cannot
            // change after a continuation has read it.
            if (done)
            {
                return;
            }
            result = value;
            exception = error;
            done = true;
            next = continuation;
            continuation = null;
        }
        // The continuation is invoked outside the lock so the gate is not held while awaiting code
        // runs; it runs on the thread that called Complete, the main thread for these coroutines.
        next?.Invoke();
    }
}

/// <summary>
/// Makes Unity's yield instructions, coroutines and requests awaitable: each runs as a coroutine on
/// the main thread.
/// </summary>
public static class AwaitExtensions
{
    public static InstructionAwaiter<object> GetAwaiter(this WaitForSeconds instruction) => Run<object>(instruction);

    public static InstructionAwaiter<object> GetAwaiter(this WaitForSecondsRealtime instruction) => Run<object>(instruction);

    public static InstructionAwaiter<object> GetAwaiter(this WaitForEndOfFrame instruction) => Run<object>(instruction);

    public static InstructionAwaiter<object> GetAwaiter(this WaitForFixedUpdate instruction) => Run<object>(instruction);

    public static InstructionAwaiter<object> GetAwaiter(this WaitUntil instruction) => Run<object>(instruction);

    public static InstructionAwaiter<object> GetAwaiter(this WaitWhile instruction) => Run<object>(instruction);

    /// <summary>
    /// Yielding null from a coroutine makes Unity resume it on the next frame.
    /// </summary>
    public static InstructionAwaiter<object> GetAwaiter(this WaitForNextFrame instruction) => Run<object>(null);

    /// <summary>
    /// The operation itself becomes the await's result, so the caller can read its progress or data
    /// afterwards.
    /// </summary>
    public static InstructionAwaiter<AsyncOperation> GetAwaiter(this AsyncOperation operation) => Run(operation, operation);

    public static InstructionAwaiter<UnityWebRequestAsyncOperation> GetAwaiter(this UnityWebRequestAsyncOperation operation) => Run(operation, operation);

    public static InstructionAwaiter<WWW> GetAwaiter(this WWW www) => Run(www, www);

    public static WaitForMainThreadCoroutine GetAwaiter(this WaitForMainThread instruction)
    {
        WaitForMainThreadCoroutine coroutine = new WaitForMainThreadCoroutine();
        coroutine.Start();
        return coroutine;
    }

    public static InstructionAwaiter<object> GetAwaiter(this IEnumerator coroutine) => Run(coroutine, CancellationToken.None);

    internal static InstructionAwaiter<object> Run(IEnumerator coroutine, CancellationToken token)
    {
        InstructionAwaiter<object> awaiter = new InstructionAwaiter<object>();
        StartOnMainThread(Step(coroutine, awaiter, token));
        return awaiter;
    }

    private static InstructionAwaiter<T> Run<T>(object instruction, T result = default)
    {
        InstructionAwaiter<T> awaiter = new InstructionAwaiter<T>();
        StartOnMainThread(Wait(instruction, result, awaiter));
        return awaiter;
    }

    internal static void StartOnMainThread(IEnumerator routine)
    {
        // StartCoroutine has to be called on the main thread; RunOnUnityScheduler calls it inline
        // there, or posts it to the context captured at load.
        SyncContextUtil.RunOnUnityScheduler(() => SingletonGameObject<AsyncCoroutineRunner>.Instance.StartCoroutine(routine));
    }

    private static IEnumerator Wait<T>(object instruction, T result, InstructionAwaiter<T> awaiter)
    {
        // Unity waits on the instruction as this routine's yield, so Complete runs in the frame in
        // which the instruction finishes.
        yield return instruction;
        awaiter.Complete(result, null);
    }

    /// <summary>
    /// Steps the coroutine itself, so its exceptions reach the awaiter; a cancelled token ends it.
    /// </summary>
    private static IEnumerator Step(IEnumerator coroutine, InstructionAwaiter<object> awaiter, CancellationToken token)
    {
        while (true)
        {
            object current;
            try
            {
                // Cancellation is checked before each step, so it takes effect when the inner
                // coroutine would next resume, not while Unity is waiting on its yielded
                // instruction.
                token.ThrowIfCancellationRequested();
                if (!coroutine.MoveNext())
                {
                    break;
                }
                current = coroutine.Current;
            }
            catch (Exception e)
            {
                awaiter.Complete(null, e);
                yield break;
            }
            // C# forbids yield return inside a try that has a catch, which is why the value is
            // yielded outside it.
            yield return current;
        }
        awaiter.Complete(null, null);
    }
}
