using System;
using TeldeVik.Helpers;

namespace EllaBex
{
    /// <summary>
    /// Tells plain classes that the application is about to quit.
    /// </summary>
    public class UnityLifetimeHelper : SingletonGameObject<UnityLifetimeHelper>
    {
        public event EventHandler OnApplicationWillQuit;

        private void OnApplicationQuit()
        {
            OnApplicationWillQuit?.Invoke(this, EventArgs.Empty);
        }
    }
}
