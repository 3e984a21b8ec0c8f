/*
 * Lists the screen's resolutions that are at least a minimum width wide, one entry per size and
 * sorted smallest first, falls back to the window's size when none qualify, and applies a size
 * through Unity's Screen API.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EllaBex.Helpers
{
    /// <summary>
    /// The screen's resolutions, at least a given width wide.
    /// </summary>
    public static class ResolutionManager
    {
        public static List<Resolution> GetSupportedResolutions(int minWidth)
        {
            // Grouping by width and height keeps the first entry Screen.resolutions lists for each
            // size and drops its other refresh rates; with minWidth 1280, 1920x1080 at 60 Hz and
            // 144 Hz become one 1920x1080 entry.
            return Screen.resolutions
                .Where(r => r.width >= minWidth)
                .GroupBy(r => (r.width, r.height))
                .Select(g => g.First())
                .OrderBy(r => r.width).ThenBy(r => r.height)
                .ToList();
        }

        /// <summary>
        /// The smallest supported resolution at least minWidth wide, else the current one.
        /// </summary>
        public static Resolution GetLowestResolution(int minWidth)
        {
            List<Resolution> supported = GetSupportedResolutions(minWidth);
            return supported.Count > 0 ? supported[0] : GetCurrentWindowResolution();
        }

        public static Resolution GetCurrentWindowResolution()
        {
            return new Resolution { width = Screen.width, height = Screen.height, refreshRate = Screen.currentResolution.refreshRate };
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.SetResolution(width, height, fullscreen);
        }
    }
}
