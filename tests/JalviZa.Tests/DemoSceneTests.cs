/*
 * Starts the UI library's example scene as a separate app and checks its widgets through console
 * commands and the app log. Each test gets a fresh app from Demo, which waits until the navigation
 * root has appeared before anything else happens. DataBinderTests instead runs a data binder
 * inside the test process through UnityStandIn.Engine.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace JalviZa.Tests
{
    /// <summary>The UI library's example scene, as its start builds it, driven from the console.</summary>
    public class DemoSceneTests
    {
        static AppRun Demo()
        {
            AppRun demo = new AppRun("demo");
            // Without this wait, the first command could run before the root controller has
            // appeared.
            demo.WaitForLog("ViewDidAppear: NavigationRootViewController");
            return demo;
        }

        [Fact]
        public void BindingsEchoTheWidgetsUntilRemoved()
        {
            using AppRun demo = Demo();
            // Each bound widget's value is echoed in its own label.
            Assert.Contains("lblTextEcho [label] hello", demo.Do("type txtInput hello"));
            Assert.Contains("lblSliderEcho [label] 30", demo.Do("slide slider 30"));
            Assert.Contains("lblToggleEcho [label] True", demo.Do("toggle toggle"));
            Assert.Contains("lblToggleGroupEcho [label] 2", demo.Do("toggle toggleGroup/2"));
            Assert.Contains("lblToggleGroupEnumEcho [label] enumvalue3", demo.Do("toggle enumvalue3"));
            // After the binding is removed, the input and slider still change, but their echo
            // labels keep the old "hello" and 30.
            demo.Do("click btnRemoveBinding");
            string screen = demo.Do("type txtInput after");
            Assert.Contains("txtInput [input] after", screen);
            Assert.Contains("lblTextEcho [label] hello", screen);
            Assert.Contains("lblSliderEcho [label] 30", demo.Do("slide slider 80"));
            demo.Do("click btnClose");
            demo.WaitUntil(s => !s.Contains("DataBindingViewController"), "the panel to close");
        }

        [Fact]
        public void PopupsShowAndCloseWithTheirMask()
        {
            using AppRun demo = Demo();
            string popup = demo.Do("click btnOpenPopup");
            Assert.Contains("FullscreenMask(Clone)", popup);
            Assert.Contains("lblWindowTitle [label] test message", popup);
            // The first Label line in the dump is the Ok button and the second is Cancel. Clicking
            // the second button closes both the popup and its mask.
            Assert.Equal("Label [label] Ok", AppRun.Line(popup, "Label"));
            Assert.Equal("Label [label] Cancel", AppRun.Line(popup, "Label", 2));
            demo.Do("click PopupButton(Clone)#2");
            demo.WaitUntil(s => !s.Contains("Popup(Clone)") && !s.Contains("FullscreenMask"), "the popup and mask to close");

            demo.Do("click btnOpenPopupAutoClose");
            // The auto-closing popup is still open after 2 s and must be gone within the next 5.
            Assert.Contains("Popup(Clone)", demo.Do("wait 2"));
            demo.WaitUntil(s => !s.Contains("Popup(Clone)"), "the popup to close itself", 5);

            Assert.Contains("CustomPopup(Clone)", demo.Do("click btnOpenCustomPopup"));
        }

        [Fact]
        public void NavigationPushesTheDetailInPlaceOfTheRootAndPopsBack()
        {
            using AppRun demo = Demo();
            demo.Do("click btnPushViewController");
            // The root disappears from the dump once the detail is pushed, so the detail replaces
            // the root instead of stacking over it.
            string detail = demo.WaitUntil(s => !s.Contains("NavigationRootViewController"), "the root to hide");
            Assert.Contains("btnPopViewController", detail);
            demo.Do("click btnPopViewController");
            string root = demo.WaitUntil(s => !s.Contains("NavigationDetailViewController"), "the detail to hide");
            Assert.Contains("btnPushViewController", root);
            // Waiting for this log entry lets the pop finish before the next push.
            demo.WaitForLog("FsUIViewController ViewDidDisappear: NavigationDetailViewController");

            // a pop with only the root left keeps the root shown
            demo.Do("click btnPushViewController");
            // The second pop happens with only the root left. It must keep the root shown and must
            // not log "Stack empty".
            demo.Do("wait 0.8");
            demo.Do("click btnPopViewController");
            demo.Do("click btnPopViewController");
            Assert.Contains("btnPushViewController", demo.WaitUntil(s => !s.Contains("NavigationDetailViewController"), "the detail to hide"));
            Assert.DoesNotContain("Stack empty", demo.Log);
        }

        [Fact]
        public void TabsSwitchUnlessDisabled()
        {
            using AppRun demo = Demo();
            // At start, neither tab view 2 nor tab view 3 is shown.
            Assert.DoesNotMatch("tabView[23]", demo.Do("screen"));
            string screen = demo.Do("toggle tab2");
            Assert.Contains("tab2 [toggle on]", screen);
            demo.WaitUntil(s => s.Contains("tabView2") && !Regex.IsMatch(s, "tabView[13]"), "tab 2 alone");
            demo.Do("click btnDisableTabs");
            // While tabs are disabled, toggling tab 3 leaves it off.
            Assert.Contains("tab3 [toggle off disabled]", demo.Do("toggle tab3"));
            demo.Do("click btnEnableTabs");
            demo.Do("toggle tab3");
            demo.WaitUntil(s => s.Contains("tabView3") && !s.Contains("tabView2"), "tab 3 alone");
        }

        [Fact]
        public void TableListsSelectsUpdatesAndRefreshes()
        {
            using AppRun demo = Demo();
            string screen = demo.Do("screen");
            // The table starts with nine items. Clicking the third cell marks it selected, and its
            // updated text must appear within 5.
            Assert.Equal(9, Regex.Matches(screen, @"Text \[label\] item \d").Count);
            Assert.EndsWith("selected", AppRun.Line(demo.Do("click Cell(Clone)#3"), "Cell(Clone)", 3));
            demo.WaitFor("Text [label] AANGEPASTE DATA", 5);
            screen = demo.Do("click btnRefresh");
            Assert.DoesNotContain("item 1", screen);
            // After the refresh, item 1 is gone and eight cells remain.
            Assert.Equal(8, Regex.Matches(screen, @"Cell\(Clone\)").Count);
        }

        [Fact]
        public void EventHandlerPanelLogsEachPointerEvent()
        {
            using AppRun demo = Demo();
            demo.Do("click EventHandlerViewController");
            demo.Do("scroll EventHandlerViewController 2");
            demo.Do("drag EventHandlerViewController 5 5");
            demo.Do("click btnNext");
            // Each of these nine handler names must appear in the log after the clicks, scroll and
            // drag above.
            foreach (string handler in new[] { "PointerClicked", "PointerEntered", "PointerExited", "PointerDowned", "PointerUpped", "Scrolled", "DragBegan", "Dragged", "DragEnded" })
            {
                demo.WaitForLog("HandleOn" + handler);
            }
        }

        [Fact]
        public void PagerMovesThePage()
        {
            using AppRun demo = Demo();
            // Next moves the pager to 0.50 and then 1.00, and stays at 1.00 on the last page. Prev
            // goes back to 0.50.
            Assert.Equal("pager [scroll 0.50,1.00]", AppRun.Line(demo.Do("click btnNext"), "pager"));
            Assert.Equal("pager [scroll 1.00,1.00]", AppRun.Line(demo.Do("click btnNext"), "pager"));
            Assert.Equal("pager [scroll 1.00,1.00]", AppRun.Line(demo.Do("click btnNext"), "pager"));
            Assert.Equal("pager [scroll 0.50,1.00]", AppRun.Line(demo.Do("click btnPrev"), "pager"));
        }

        [Fact]
        public void VideoViewPlaysTheStreamingAssetsVideo()
        {
            using AppRun demo = Demo();
            string first = AppRun.Line(demo.Do("screen"), "videoPlayer");
            // The streamed clip is 20 s long and playing, and the line differs half a second later
            // because the position moves.
            Assert.Matches(@"\[video demo\.mp4 [0-9.]+/20\.00s playing\]", first);
            Assert.NotEqual(first, AppRun.Line(demo.Do("wait 0.5"), "videoPlayer"));
        }

        [Fact]
        public void ContainerShowsItsContainedController()
        {
            using AppRun demo = Demo();
            // Each element must sit on the line after its parent in the dump, so the label is
            // inside the contained controller, which is inside the container view.
            Assert.Matches(@"containerView \[panel[^\n]*\n\s+DemoContainedViewController \[panel[^\n]*\n\s+lblTest \[label\] contained view", demo.Do("screen"));
        }

        [Fact]
        public void WindowMovesAndResizesWithinLimitsAndTheFittingLayoutApplies()
        {
            using AppRun demo = Demo();
            Assert.Equal("LayoutPanel [panel 600x100]", AppRun.Line(demo.Do("screen"), "LayoutPanel"));
            Assert.Equal("Window [panel 300x200 @30,-20]", AppRun.Line(demo.Do("drag dragHandle 30 -20"), "Window"));
            // From 300x200, a resize drag of 500,-500 would reach 800x700 without limits. It stops
            // at 600x400, and the opposite drag stops at 150x100.
            Assert.Equal("Window [panel 600x400 @30,-20]", AppRun.Line(demo.Do("drag ResizeHandle 500 -500"), "Window"));
            Assert.Equal("Window [panel 150x100 @30,-20]", AppRun.Line(demo.Do("drag ResizeHandle -900 900"), "Window"));
        }

        [Fact]
        public void AwaitTestCountsThenCatchesTheCancellation()
        {
            using AppRun demo = Demo();
            demo.WaitForLog("testroutine test counter");
            // The counter log must appear, and then the log of the caught cancellation.
            demo.WaitForLog("Caught exception!");
        }

        [Fact]
        public void ShowsAndHidesCompleteThroughTheirTransitions()
        {
            using AppRun demo = Demo();
            demo.Do("click btnPushViewController");
            string moving = demo.Do("screen");
            // While the push transition runs, the detail panel still has an x offset. The wait
            // below needs the full-size panel with no offset.
            Assert.Matches(@"NavigationDetailViewController \[panel 1280x720 @\d+,0\]", moving);
            demo.WaitFor("NavigationDetailViewController [panel 1280x720]\n");
            demo.WaitForLog("FsUIViewController ViewDidAppear: NavigationDetailViewController");
            demo.WaitForLog("FsUIViewController ViewDidDisappear: NavigationRootViewController");
        }
    }

    /// <summary>The data binder in this process, beside another script's listener.</summary>
    [Collection("InProcess")]
    public class DataBinderTests
    {
        [Fact]
        public void TypingKeepsPartialNumbersAndClearingKeepsOtherListeners()
        {
            // Runs in the "InProcess" collection, so it does not run in parallel with the other
            // in-process tests.
            UnityStandIn.Engine.Run(() =>
            {
                var model = new TeldeVik.DataBind.FsBindExampleModel();
                var field = new UnityEngine.GameObject("txtFloat").AddComponent<UnityEngine.UI.InputField>();
                var binder = new TeldeVik.DataBind.FsDataBinder<TeldeVik.DataBind.FsBindExampleModel>(model);
                binder.Bind("MyFloat", field, TeldeVik.DataBind.FsBindDirection.TwoWay);
                // The field keeps the partial "2." as typed while the model already holds 2.
                field.text = "2.";
                Assert.Equal("2.", field.text);
                Assert.Equal(2f, model.MyFloat);

                int heard = 0;
                field.onValueChanged.AddListener(_ => heard++);
                // ClearBindings removes only the binder's listener. The test's own listener still
                // fires once, and the model keeps 2 after the field changes to 5.
                binder.ClearBindings();
                field.text = "5";
                Assert.Equal(1, heard);
                Assert.Equal(2f, model.MyFloat);
                return System.Threading.Tasks.Task.CompletedTask;
            });
        }
    }
}
