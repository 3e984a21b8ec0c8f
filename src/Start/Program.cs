using System;
using System.IO;
using UnityStandIn;

namespace JalviZa.Start
{
    /// <summary>
    /// Starts the app (or, with "demo", the UI library's example scene) on the console device.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH")))
            {
                Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
            }
            ConsoleDevice device = new ConsoleDevice(Console.In, Console.Out);
            bool demo = args.Length > 0 && args[0] == "demo";
            Engine.Run(demo ? DemoScene.Build : (Action)AppScene.Build, device);
        }
    }
}
