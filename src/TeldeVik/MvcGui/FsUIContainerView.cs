/*
 * Hosts a child view controller inside this view. The controller is created from
 * viewControllerPrefab through the FsUIViewManager singleton the first time it is needed, and its
 * main panel is then moved into this container. Showing the view also shows the child when
 * autoShow is set, and hiding the view hides the child too.
 */
using TeldeVik.Helpers;
using UnityEngine;

namespace TeldeVik.MvcGui
{
    public class FsUIContainerView : FsUIView
    {
        public bool autoShow = true;

        public FsUIViewController viewControllerPrefab;
        private FsUIViewController viewController;
        /// <summary>
        /// Reading this property runs CheckViewController, so even a null check can create the
        /// controller and re-parent its panel into this container.
        /// </summary>
        public FsUIViewController ViewController { get { CheckViewController(); return viewController; } private set { viewController = value; } }



        public override void Show()
        {
            base.Show();
            if (autoShow)
            {
                ShowViewController();
            }
        }

        public override void Hide()
        {
            base.Hide();
            if (ViewController != null)
            {
                ViewController.Hide();
            }
        }

        public void ShowViewController()
        {
            // The child is hidden first and then shown, so a child that is already visible goes
            // through a full hide and show cycle.
            HideViewController();
            CheckViewController();
            ViewController.Show();
        }

        private void CheckViewController()
        {
            if (viewController == null && viewControllerPrefab != null)
            {
                viewController = SingletonGameObject<FsUIViewManager>.Instance.GetNewViewController(viewControllerPrefab.name);
            }
            if (viewController != null)
            {
                viewController.mainPanel.MoveToContainerView(this);
            }
        }

        public void HideViewController()
        {
            if (ViewController != null)
            {
                ViewController.Hide();
            }
        }
    }
}
