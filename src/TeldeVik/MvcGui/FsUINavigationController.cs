/*
 * Keeps a stack of view controllers of which only the top one is shown. Pushing hides the current
 * top and shows the new one. Popping hides the top and shows the one below again, and the last
 * entry is never popped. Appearing resets the stack to the root controller, and disappearing hides
 * and removes every entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TeldeVik.Helpers;


namespace TeldeVik.MvcGui
{
    public class FsUINavigationController : FsUIViewController
    {
        public FsUIViewController rootViewController;

        /// <summary>
        /// The top is the visible controller, and after initialization the bottom entry is the
        /// root.
        /// </summary>
        private Stack<FsUIViewController> viewControllerStack = new Stack<FsUIViewController>();

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            InitializeRootViewController();
        }

        protected override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            ClearViewControllers();
        }


        public void InitializeRootViewController()
        {
            if (rootViewController == null)
                Debug.LogError("FsUINavigationController: trying to initialize without rootViewController", transform);
            // Clearing first means that repeated initialization leaves exactly one root entry.
            ClearViewControllers();
            PushViewController(rootViewController);
        }

        public void Initialize(FsUIViewController vc)
        {
            rootViewController = vc;
            InitializeRootViewController();

        }

        public void ClearViewControllers()
        {
            while (viewControllerStack.Count > 0)
            {
                var viewController = viewControllerStack.Pop();
                viewController.Hide();
            }
        }

        public void PushViewController(string viewControllerId)
        {
            // The id is resolved through the FsUIViewManager singleton before the push.
            PushViewController(SingletonGameObject<FsUIViewManager>.Instance.GetViewController(viewControllerId));
        }

        public void PushViewController(FsUIViewController vc)
        {
            if (viewControllerStack.Count > 0)
            {
                viewControllerStack.Peek().Hide();
            }
            viewControllerStack.Push(vc);
            // The back reference is assigned before Show, so it is already in place while the
            // controller shows.
            vc.NavigationController = this;
            vc.Show();
        }

        public void PopViewController()
        {
            // At least one entry is kept, so the root stays shown. A pop with zero or one entries
            // does nothing.
            if (viewControllerStack.Count <= 1)
            {
                return;
            }
            var viewController = viewControllerStack.Pop();
            viewController.Hide();
            viewControllerStack.Peek().Show();
        }
    }
}
