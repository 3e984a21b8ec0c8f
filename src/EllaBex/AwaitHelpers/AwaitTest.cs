/*
 * Runs async methods that await Unity yield instructions, coroutines, web requests and thread
 * switches, logging Time.time or the managed thread id around each await so the timing can be read
 * from the console. Start runs only the cancellation scenario, and the other Run methods sit ready
 * to be awaited there instead. The two WaitForSeconds scenarios set Time.timeScale to 0.5 and
 * leave it there, which slows every later scaled-time wait. The exception scenarios show how an
 * exception thrown after an await reaches, or misses, a surrounding try.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
namespace EllaBex.AwaitHelpers
{
    public class AwaitTest : MonoBehaviour
    {
        /// <summary>
        /// Unity calls Start without awaiting it, so it is async void; change the awaited method
        /// here to run a different scenario.
        /// </summary>
        private async void Start()
        {
            await RunCancellationTestAsync();
        }
        public IEnumerator TestCoroutine(string naam)
        {
            Debug.Log("printtest start");

            // Counter adds scaled frame time, so the loop lasts about 2 game seconds: at 60 fps
            // and timeScale 1, deltaTime is about 0.0167, giving roughly 120 frames, while at
            // timeScale 0.5 it takes about 4 real seconds.
            float counter = 0;
            while (counter < 2)
            {
                counter += Time.deltaTime;
                Debug.Log(naam + " test counter " + counter);
                yield return null;
            }

            Debug.Log("printtest einde");
        }
        private async Task RunWaitForSecondsTestAsync()
        {
            // WaitForSeconds counts scaled time, so with timeScale 0.5 the 5 second wait takes
            // about 10 real seconds.
            Time.timeScale = 0.5f;
            Debug.Log("RunAwaitSecondsTestAsync Waiting 5 seconds...");
            await new WaitForSeconds(5f);
            Debug.Log("RunAwaitSecondsTestAsync Done!");
        }
        private async Task RunWaitForSecondsRealtimeTestAsync()
        {
            Time.timeScale = 0.5f;
            Debug.Log("RunAwaitSecondsTestAsync Waiting 5 seconds...");
            // Runs at the same speed even with the timescale of 0.5;
            await new WaitForSecondsRealtime(5f);
            Debug.Log("RunAwaitSecondsTestAsync Done!");
        }
        private async Task RunWaitForNextFrameTestAsync()
        {
            Debug.Log("RunAwaitSecondsTestAsync, Time: " + Time.time);

            await new WaitForNextFrame();

            Debug.Log("RunAwaitSecondsTestAsync Done! Time: " + Time.time);
        }
        private async Task RunWaitForFixedUpdateTestAsync()
        {
            Debug.Log("RunWaitForFixedUpdateTestAsync, Time: " + Time.time);

            await new WaitForFixedUpdate();

            Debug.Log("RunWaitForFixedUpdateTestAsync Done! Time: " + Time.time);
        }
        private async Task RunWaitUntillTestAsync()
        {
            Debug.Log("RunWaitUntillTestAsync, Time: " + Time.time);

            // Time.time is scaled seconds since startup; if it is already at least 5, the wait
            // ends at once.
            await new WaitUntil(() => Time.time >= 5f);

            Debug.Log("RunWaitUntillTestAsync Done! Time: " + Time.time);
        }
        private async Task RunWaitWhileTestAsync()
        {
            Debug.Log("RunWaitWhileTestAsync, Time: " + Time.time);

            // WaitWhile keeps waiting as long as the predicate is true, so this resumes only once
            // Time.time passes 10.
            await new WaitWhile(() => Time.time <= 10f);

            Debug.Log("RunWaitWhileTestAsync Done! Time: " + Time.time);
        }

        private async Task RunUnityWebrequestTestAsync()
        {
            Debug.Log("RunUnityWebrequestTestAsync, Time: " + Time.time);
            UnityWebRequest request = UnityWebRequest.Get("https://api.ipify.org?format=json");
            await request.SendWebRequest();

            Debug.Log(request.downloadHandler.text);
            // The response text is read before Dispose, because disposing releases the download
            // handler.
            request.Dispose();

            Debug.Log("RunUnityWebrequestTestAsync Done! Time: " + Time.time);
        }
        private async Task TestThreads()
        {
            Debug.LogFormat("ThreadID : {0}", Thread.CurrentThread.ManagedThreadId);

            // ConfigureAwait(false) lets the continuation run on a thread pool thread, so the next
            // logged id can differ from the first.
            await Task.Delay(1000).ConfigureAwait(false);

            Debug.Log("Delay ConfigureAwait(false)");

            Debug.LogFormat("ThreadID : {0}", Thread.CurrentThread.ManagedThreadId);
            // The id logged after this await shows which thread the continuation resumed on.
            await new WaitForMainThread();

            Debug.LogFormat("ThreadID : {0}", Thread.CurrentThread.ManagedThreadId);

            Debug.Log((await new WWW("https://api.ipify.org?format=json")).text);

            Debug.LogFormat("ThreadID : {0}", Thread.CurrentThread.ManagedThreadId);
        }

        private async Task RunIenumeratorTestAsync()
        {
            Debug.Log("RunIenumeratorTestAsync, Time: " + Time.time);

            // The coroutine itself is awaited, so the Done line follows the end of its loop.
            await TestCoroutine("testroutine");

            Debug.Log("RunIenumeratorTestAsync Done! Time: " + Time.time);
        }
        private async Task RunUnhandledExceptionTestAsync()
        {
            //will not be caught now
            await WaitThenThrowException();
        }

        private async Task WaitThenThrowException()
        {
                await new WaitForSeconds(1.5f);
                // The throw comes after the wait, so it is stored in the returned Task and not
                // thrown at the call site.
                throw new Exception("asdf");
        }

        private async Task RunTryCatchExceptionTestAsync()
        {
            try
            {
                // Awaiting the faulted Task rethrows "foo" here, where the catch below handles it.
                await NestedRunAsync();
            }
            catch (Exception e)
            {
                Debug.Log("Caught exception! " + e.Message);
            }
        }
        private async Task NestedRunAsync()
        {
            await new WaitForSeconds(1);
            throw new Exception("foo");
        }
        private async Task RunTryCatchException2TestAsync()
        {
            try
            {
                // The outer catch sees only exceptions that escape the inner catch.
                try
                {
                    Debug.Log("RunIenumeratorTestAsync, Time: " + Time.time);

                    await TestExceptionCoroutine("testexception");

                    Debug.Log("RunIenumeratorTestAsync Done!, Time: " + Time.time);
                }
                catch(Exception e)
                {

                    Debug.Log("Caught exception! " + e.Message);
                }
            }
            catch (Exception e)
            {

                Debug.Log("2Caught exception! " + e.Message);
            }
        }
        public IEnumerator TestExceptionCoroutine(string naam)
        {
            Debug.Log("printtest start");

            float counter = 0;
            while (counter < 2)
            {
                counter += Time.deltaTime;
                Debug.Log(naam + " test counter " + counter);

                // Counter reaches 1 about one game second in, before the loop limit of 2, so the
                // throw always comes first and the end log is never reached.
                if (counter >= 1)
                {
                    throw new Exception("TestExceptionCoroutine thrown exception");
                }

                yield return null;
            }

            Debug.Log("printtest einde");
        }

        private async Task RunCancellationTestAsync()
        {
            Debug.Log("RunCancellationTestAsync, Time: " + Time.time);
            CancellationTokenSource cts = new CancellationTokenSource();
            // The token cancels after 1000 ms, about halfway through TestCoroutine's 2 second loop
            // at timeScale 1.
            cts.CancelAfter(1000);

            try
            {
                // Any exception this await surfaces is logged by message, and the method then goes
                // on to its final log.
                await AwaitableExtensions.ConfigureAwait(TestCoroutine("testroutine"), cts.Token);
            }
            catch (Exception e)
            {

                Debug.Log("Caught exception! " + e.Message);
            }


            Debug.Log("RunCancellationTestAsync Done! Time: " + Time.time);
        }
    }
}
