/*
 * A tab that shows its view controller when it is enabled and hides it when it is disabled, each
 * after the base tab handling. A tab with no controller gets only the base behaviour.
 */
using System;
using UnityEngine;
namespace TeldeVik.MvcGui
{

    [Serializable]
    public class FsUIMenuItem : FsUITabBase
    {
        public FsUIViewController viewController;

        public override void EnableTab()
        {
            base.EnableTab();
            if (viewController != null)
            {
                viewController.Show();
            }
        }

        public override void DisableTab()
        {
            base.DisableTab();
            if (viewController != null)
            {
                viewController.Hide();
            }
        }
    }
}
