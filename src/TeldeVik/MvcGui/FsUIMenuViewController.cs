/*
 * A tab controller whose tabs are FsUIMenuItem entries. Before the base Awake runs, it passes the
 * tabs to the base class, stops each tab's controller from showing at start and turns off subview
 * loading.
 */
using UnityEngine;
using TeldeVik.Helpers;


namespace TeldeVik.MvcGui
{
    public class FsUIMenuViewController : FsUITabViewControllerBase
    {
        public FsUIMenuItem[] tabs;


        protected override void Awake()
        {
            tabsBase = tabs;
            for (int i = 0; i < tabs.Length; i++)
            {
                if (tabs[i].viewController != null)
                {
                    tabs[i].viewController.showAtStart = false;
                }
            }
            loadSubviews = false;
            base.Awake();
        }




    }
}
