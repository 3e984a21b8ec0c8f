using TeldeVik.Helpers;
using JaltaTra;
using EllaBex;
using EllaBex.Helpers;
using System;
using UnityEngine;

namespace JaltaTra
{
    /// <summary>
    /// ResolutionMonitor class to check the screen resolution at runtime
    /// </summary>
    public class ResolutionMonitor : MonoBehaviour
    {
        #region Public Event

        /// <summary>
        /// Event to invoke when the resolution has changed.
        /// </summary>
        public event EventHandler OnResolutionChanged;

        #endregion

        #region Private Fields

        private float stableResolutionTime;
        private Resolution lastResolution;

        #endregion

        #region Unity Methods

        private void Start()
        {
            lastResolution = ResolutionManager.GetCurrentWindowResolution();
        }

        private void Update()
        {
            if ( Input.GetKeyDown(KeyCode.Escape))
            {
                QuitFullscreen();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Quit fullscreen
        /// </summary>
        public void QuitFullscreen()
        {
            Debug.Log("quitfullscreen: " + SingletonObject<JalviZaApplicationManager>.Instance.appSettings.Fullscreen.ToString());
            if (Screen.fullScreen)
            {
                SingletonObject<JalviZaApplicationManager>.Instance.appSettings.Fullscreen = false;
                SingletonObject<JalviZaApplicationManager>.Instance.SaveSettings();
                SingletonObject<JalviZaApplicationManager>.Instance.ApplySettings();
            }
        }

        private void MonitorResolution()
        {
            if( lastResolution.width == ResolutionManager.GetCurrentWindowResolution().width &&
                lastResolution.height == ResolutionManager.GetCurrentWindowResolution().height)
            {
            }
        }

        /// <summary>
        /// Restores the window to the minimum resolution when it is smaller.
        /// </summary>
        private void CheckMinimumResolution()
        {
            Resolution res = ResolutionManager.GetCurrentWindowResolution();
            int minHorizontalResolution = JalviZaConstants.MinHorizontalResolution;
            int minVerticalResolution = JalviZaConstants.MinVerticalResolution;

            if( res.width < minHorizontalResolution || res.height < minVerticalResolution)
            {
                // user shrank the window below the minimum resolution
                // set it back to at least the minimum resolution
                int newResolutionWidth = Mathf.Max(res.width, minHorizontalResolution);
                int newResolutionHeight = Mathf.Max(res.height, minVerticalResolution);

                ResolutionManager.SetResolution(newResolutionWidth, newResolutionHeight, SingletonObject<JalviZaApplicationManager>.Instance.appSettings.Fullscreen);
            }
        }

        #endregion
    }
}
