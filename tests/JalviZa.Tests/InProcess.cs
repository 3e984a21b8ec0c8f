using System;
using System.IO;
using System.Threading.Tasks;
using JaltaTra;
using UnityStandIn;
using Xunit;

namespace JalviZa.Tests
{
    /// <summary>Tests that run the app's classes in this process share its statics, so they run one at a time.</summary>
    [CollectionDefinition("InProcess", DisableParallelization = true)]
    public class InProcessCollection
    {
    }

    static class InProcess
    {
        /// <summary>Runs body on the engine's main thread with a fresh persistentDataPath and an initialized manager.</summary>
        public static string Run(Func<JalviZaApplicationManager, Task> body)
        {
            string dataPath = Directory.CreateTempSubdirectory("jalviza-").FullName;
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
            Engine.Run(async () =>
            {
                typeof(JalviZaApplicationManager).GetField("initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(JalviZaApplicationManager.Instance, false);
                await JalviZaApplicationManager.Instance.Initialize();
                await body(JalviZaApplicationManager.Instance);
            });
            return dataPath;
        }
    }
}
