using UnityEngine;

/// <summary>
/// Awaiting it continues on Unity's main thread; yielded in a coroutine, which already runs there,
/// it does not wait.
/// </summary>
public class WaitForMainThread : CustomYieldInstruction
{
    public override bool keepWaiting => false;
}
