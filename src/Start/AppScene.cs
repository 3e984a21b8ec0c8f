namespace JalviZa.Start
{
    /// <summary>
    /// The app's main scene.
    /// </summary>
    public static class AppScene
    {
        public static void Build()
        {
            SceneBuilder scene = new SceneBuilder(debugMode: false);
            scene.Activate();
        }
    }
}
