/*
 * Builds the demo scene in code with SceneBuilder: one controller per demo, each given by hand the
 * references its field-driven fill leaves out, then an await test, a window and a layout switcher.
 * The root stays inactive until Activate at the end, so Awake and OnEnable run only after all of
 * this wiring is in place.
 */
using EllaBex.AwaitHelpers;
using TeldeVik.MvcGui;
using TeldeVik.MvcGui.Demo;
using UnityEngine;
using UnityEngine.UI;

namespace JalviZa.Start
{
    /// <summary>
    /// The UI library's example scene: every demo controller with its widgets, the await test, a
    /// draggable and resizable window and a layout switcher with two saved layouts.
    /// </summary>
    public static class DemoScene
    {
        /// <summary>
        /// Program.Main passes this to Engine.Run when the first argument is "demo".
        /// </summary>
        public static void Build()
        {
            // Makes the inactive root, canvas, event system and view manager, with debugMode
            // passed into FsUISettings.
            SceneBuilder scene = new SceneBuilder(debugMode: true);
            // Registered as a resource named "CustomPopup", with the title, message, button panel
            // and OK button children that PopupView builds.
            SceneBuilder.Register("CustomPopup", SceneBuilder.PopupView("CustomPopup"));

            // True shows it at start; Controller then fills public widget fields such as slider
            // and both toggle groups with children named after them.
            DemoDataBindingViewController dataBinding = scene.Controller<DemoDataBindingViewController>("DataBindingViewController", true);
            // Unity's Slider defaults to a 0 to 1 range.
            dataBinding.slider.maxValue = 100;
            // The first group's toggles are named "0" to "2", the second's after enum values.
            ToggleGroupOf(dataBinding.toggleGroup, "0", "1", "2");
            ToggleGroupOf(dataBinding.toggleGroupEnum, "enumvalue1", "enumvalue2", "enumvalue3");
            ((Button)SceneBuilder.Widget("btnClose", typeof(Button), dataBinding.mainPanel.transform, 0)).onClick.AddListener(dataBinding.HandleBtnClose);

            scene.Controller<DemoEventHandlerViewController>("EventHandlerViewController", true);

            // Fill skips fields of controller types, so the root controller is made here, hidden
            // at start, and assigned by hand.
            FsUINavigationController navigation = scene.Controller<FsUINavigationController>("NavigationController", true);
            navigation.rootViewController = scene.Controller<DemoNavigationRootViewController>("NavigationRootViewController");
            DemoNavigationDetailViewController detail = scene.Controller<DemoNavigationDetailViewController>("NavigationDetailViewController");
            detail.mainPanel.gameObject.AddComponent<FsUIMoveTransition>().transitionInAnchorOffset = new Vector2(400, 0);
            detail.mainPanel.gameObject.AddComponent<FsUIRotateTransition>().transitionInRotationOffset = new Vector3(0, 0, 90);

            scene.Controller<DemoPopupViewController>("PopupDemoViewController", true);

            DemoScrollRectPagerViewController pager = scene.Controller<DemoScrollRectPagerViewController>("ScrollRectPagerViewController", true);
            // Pages go under the content Widget made inside the viewport, before Activate, so
            // anything counting the content's children on Start finds three.
            for (int i = 1; i <= 3; i++)
            {
                SceneBuilder.Child("page" + i, pager.pager.GetComponent<ScrollRect>().content).AddComponent<Text>().text = "page " + i;
            }

            DemoTabViewController tabs = scene.Controller<DemoTabViewController>("TabViewController", true);
            // Names run from i + 1, giving tab1 to tab3 and tabView1 to tabView3, all directly
            // under the main panel.
            tabs.tabs = new FsUITab[3];
            for (int i = 0; i < tabs.tabs.Length; i++)
            {
                tabs.tabs[i] = new FsUITab
                {
                    tabButton = (ToggleButton)SceneBuilder.Widget("tab" + (i + 1), typeof(ToggleButton), tabs.mainPanel.transform, 0),
                    tabView = (FsUITabView)SceneBuilder.Widget("tabView" + (i + 1), typeof(FsUITabView), tabs.mainPanel.transform, 0),
                };
                // hidden until its tab is on, as a tab view stands in the scene
                tabs.tabs[i].tabView.gameObject.SetActive(false);
            }

            DemoTableViewController table = scene.Controller<DemoTableViewController>("TableViewController", true);
            // Fill leaves fields ending in "Prefab" alone, so the cell prefab is built here.
            table.cellPrefab = SceneBuilder.Prefab("Cell", go =>
            {
                FsUIStringTableViewCell cell = go.AddComponent<FsUIStringTableViewCell>();
                cell.selectable = go.AddComponent<FsUITableViewCellSelectable>();
                cell.selectable.targetGraphic = go.AddComponent<Image>();
                SceneBuilder.Child("Text", go.transform).AddComponent<Text>();
            });

            DemoVideoViewController video = scene.Controller<DemoVideoViewController>("VideoViewController", true);
            video.videoName = "demo.mp4";

            DemoContainerViewController container = scene.Controller<DemoContainerViewController>("ContainerViewController", true);
            // Hidden at start and set into viewControllerPrefab by hand, as Fill skips that field
            // by name.
            DemoContainedViewController contained = scene.Controller<DemoContainedViewController>("DemoContainedViewController");
            contained.lblTest.text = "contained view";
            container.containerView.viewControllerPrefab = contained;

            scene.Add<AwaitTest>("AwaitTest");

            // Widget does not stretch an FsUIWindow, so this 300 by 200 size holds.
            FsUIWindow window = (FsUIWindow)SceneBuilder.Widget("Window", typeof(FsUIWindow), scene.Canvas, 0);
            window.rectTransform.sizeDelta = new Vector2(300, 200);
            window.isDraggable = true;
            window.containToParentBounds = true;
            window.isResizable = true;
            // Adding the Image gives the prefab the RectTransform taken here.
            window.resizeHandlePrefab = SceneBuilder.Prefab("ResizeHandle", go => go.AddComponent<Image>()).GetComponent<RectTransform>();
            window.minSize = new Vector2(150, 100);
            window.maxSize = new Vector2(600, 400);

            FsUILayoutSwitcher switcher = SceneBuilder.Child("LayoutSwitcher", scene.Canvas).AddComponent<FsUILayoutSwitcher>();
            RectTransform layoutPanel = (RectTransform)SceneBuilder.Child("LayoutPanel", switcher.transform).transform;
            switcher.monitoredElements = new[] { layoutPanel };
            switcher.autoInitialize = true;
            switcher.monitorWindowSize = true;
            // Each SavedLayout call resizes the panel before saving: Compact holds a 200 wide
            // panel from screen size 0, Wide a 600 wide one from 15.
            switcher.layouts = new[] { SavedLayout("Compact", 0, layoutPanel, 200), SavedLayout("Wide", 15, layoutPanel, 600) };
            // Runs after both saves, so the panel starts at a size neither layout holds.
            layoutPanel.sizeDelta = new Vector2(100, 100);

            scene.Activate();
        }

        /// <summary>
        /// Widget gives a Toggle no Image of its own; each toggle is a child of the group's object.
        /// </summary>
        static void ToggleGroupOf(ToggleGroup group, params string[] names)
        {
            foreach (string name in names)
            {
                ((Toggle)SceneBuilder.Widget(name, typeof(Toggle), group.transform, 0)).group = group;
            }
        }

        /// <summary>
        /// Resizes element before SaveLayout, so the layout carries that width; element keeps it
        /// afterwards.
        /// </summary>
        static FsUILayoutVersion SavedLayout(string name, float minScreenSize, RectTransform element, float width)
        {
            element.sizeDelta = new Vector2(width, 100);
            FsUILayoutVersion layout = new FsUILayoutVersion { Name = name, platform = "Desktop", minScreenSize = minScreenSize };
            layout.SaveLayout(new[] { element });
            return layout;
        }
    }
}
