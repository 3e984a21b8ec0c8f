/*
 * Builds the main scene in code through SceneBuilder: it adds the resolution and video managers,
 * creates each view controller under the id it is looked up by, and builds the prefabs the
 * controllers instantiate at run time. Later wiring refers to objects made earlier, such as the
 * menu tabs pointing at their controllers and the case view's container views taking the steps and
 * information controllers, so the order of creation matters. Cell, MenuItem, VideoView360 and
 * SetupPrefab share the repeated prefab construction, and the 360 setup prefab is built once and
 * reused.
 */
using JaltaTra;
using JalviZa.ViewControllers;
using RenderHeads.Media.AVProVideo;
using TeldeVik.MvcGui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalviZa.Start
{
    /// <summary>
    /// The app's main scene: every view controller of src/JalviZa under the id the code looks it up
    /// with, the managers, and the prefabs the code instantiates. The login screen shows at start.
    /// </summary>
    public static class AppScene
    {
        public static void Build()
        {
            SceneBuilder scene = new SceneBuilder(debugMode: false);
            scene.Add<ResolutionMonitor>("ResolutionMonitor");
            // The MediaPlayer prefab is an object holding only a MediaPlayer component, stored on
            // VideoManager.
            scene.Add<VideoManager>("VideoManager").mediaPlayerPrefab = SceneBuilder.Prefab("MediaPlayer", go => go.AddComponent<MediaPlayer>()).GetComponent<MediaPlayer>();

            LoginViewController login = scene.Controller<LoginViewController>(JalviZaConstants.LoginViewController, true);
            // The four login widgets are moved under LoginPanel; passing false to SetParent keeps
            // their local layout instead of their world position.
            foreach (Component widget in new Component[] { login.txtEmail, login.txtPassword, login.lblErrorMessage, login.btnLogin })
            {
                widget.transform.SetParent(login.LoginPanel.transform, false);
            }
            // The panel is deactivated after the widgets are moved, so they are hidden along with
            // it.
            login.LoginPanel.Deactivate();
            login.setFirstSelectable = true;
            login.firstSelectable = login.txtEmail;

            ProcedureTableViewController procedures = scene.Controller<ProcedureTableViewController>(JalviZaConstants.ProcedureTableViewController);
            procedures.cellPrefab = Cell<ProcedureTableViewCell>("ProcedureCell");
            scene.Controller<ProcedureCaseTableViewController>(JalviZaConstants.ProcedureCaseTableViewController).cellPrefab = Cell<ProcedureCaseTableViewCell>("ProcedureCaseCell");
            DownloadTableViewController downloads = scene.Controller<DownloadTableViewController>("DownloadTableViewController");
            // Cell invokes this callback after building the cell's widgets, so btnDownload and
            // btnPlay already exist here; the colors are Unity RGB values from 0 to 1.
            downloads.cellPrefab = Cell<ProcedureCaseDownloadTableViewCell>("DownloadCell", cell =>
            {
                cell.downloadDefaultColor = new Color(0.16f, 0.5f, 0.73f);
                cell.downloadCompleteColor = new Color(0.15f, 0.76f, 0.23f);
                // the download cell shows its progress and the delete button only
                cell.btnDownload.gameObject.SetActive(false);
                cell.btnPlay.gameObject.SetActive(false);
            });
            SettingsViewController settings = scene.Controller<SettingsViewController>("SettingsViewController");
            // Each data disk toggle prefab is a Toggle with a child lblDisk holding its
            // TextMeshProUGUI label.
            scene.Controller<SelectDataDiskViewController>(JalviZaConstants.SelectDataDiskViewController).tlgDataDiskPrefab = SceneBuilder.Prefab("DataDiskToggle", go =>
            {
                go.AddComponent<Toggle>();
                SceneBuilder.Child("lblDisk", go.transform).AddComponent<TextMeshProUGUI>();
            });

            MainMenuViewController mainMenu = scene.Controller<MainMenuViewController>(JalviZaConstants.MainMenuViewController);
            // anchorMin (0,0) with anchorMax (0,1) pins the panel to the left edge over the full
            // height; with the pivot at the left middle and sizeDelta (300, 0) it is 300 units
            // wide and exactly as tall as its parent.
            RectTransform menuPanel = mainMenu.mainPanel.rectTransform;
            menuPanel.anchorMin = Vector2.zero;
            menuPanel.anchorMax = new Vector2(0, 1);
            menuPanel.pivot = new Vector2(0, 0.5f);
            menuPanel.sizeDelta = new Vector2(300, 0);
            mainMenu.badgeInfoDefaultColor = new Color(0.5f, 0.5f, 0.5f);
            mainMenu.badgeInfoNewColor = new Color(0.99f, 0.69f, 0.21f);
            // Each tab pairs a ToggleButton in the menu panel with the controller it shows, so
            // procedures, downloads and settings must be created before this.
            mainMenu.tabs = new[]
            {
                MenuItem("tglProcedures", procedures, mainMenu),
                MenuItem("tglDownloads", downloads, mainMenu),
                MenuItem("tglSettings", settings, mainMenu),
            };

            ProcedureStepsTableViewController steps = scene.Controller<ProcedureStepsTableViewController>("ProcedureStepsTableViewController");
            steps.cellPrefab = Cell<ProcedureCaseStepTableViewCell>("StepCell");
            // The steps and information controllers are created before the case view because its
            // container views take them as their controller prefabs.
            ProcedureCaseInformationViewController information = scene.Controller<ProcedureCaseInformationViewController>("ProcedureCaseInformationViewController", false, info =>
            {
                info.imgStep = (Image)SceneBuilder.Widget("imgStep", typeof(Image), info.mainPanel.transform, 0);
                // The image is also the button's target graphic, so its color reflects the
                // button's states.
                info.imgStep.gameObject.AddComponent<Button>().targetGraphic = info.imgStep;
                info.imgStep.gameObject.AddComponent<LayoutElement>();
            });
            scene.Controller<ProcedureCaseViewController>("ProcedureCaseViewController", false, caseView =>
            {
                caseView.mainVideoPanel = SceneBuilder.Stretch((RectTransform)SceneBuilder.Child("mainVideoPanel", caseView.mainPanel.transform).transform);
                // top right, leaving room for the side panel on its left and the thumbnail row below it
                caseView.mainVideoPanel.pivot = Vector2.one;
                // On a stretched rect, sizeDelta (-320, -180) leaves the panel 320 narrower and
                // 180 shorter than its parent: a 1920x1080 main panel gives 1600x900.
                caseView.mainVideoPanel.sizeDelta = new Vector2(-320, -180);
                caseView.mainVideoView2d = (VideoView)SceneBuilder.Widget("mainVideoView2d", typeof(VideoView), caseView.mainVideoPanel, 0);
                Video360View main360 = VideoView360(SceneBuilder.Child("mainVideoView360", caseView.mainVideoPanel));
                SceneBuilder.Stretch(main360.rectTransform);
                caseView.mainVideoView360 = main360;
                caseView.mainVideoView360RawImage = main360.rawImageTarget;
                caseView.mainVideoView2d.zoomEnabled = main360.zoomEnabled = true;
                // These prefabs are the smaller 2d and 360 views the controller instantiates next
                // to the main video.
                caseView.videoView2dPrefab = SceneBuilder.Prefab("VideoView2d", go => SceneBuilder.Fill(go.AddComponent<VideoView>(), go.transform, 1)).transform;
                caseView.videoView360Prefab = SceneBuilder.Prefab("VideoView360", go => VideoView360(go)).transform;
                caseView.sidePanel = (RectTransform)SceneBuilder.Child("sidePanel", caseView.mainPanel.transform).transform;
                caseView.stepsContainerView = (FsUIContainerView)SceneBuilder.Widget("stepsContainerView", typeof(FsUIContainerView), caseView.sidePanel, 0);
                caseView.stepsContainerView.viewControllerPrefab = steps;
                caseView.infoContainerView = (FsUIContainerView)SceneBuilder.Widget("infoContainerView", typeof(FsUIContainerView), caseView.sidePanel, 0);
                caseView.infoContainerView.viewControllerPrefab = information;
                caseView.sliderTime = (Slider)SceneBuilder.Widget("sliderTime", typeof(Slider), caseView.mainPanel.transform, 0);
                caseView.sliderTime.gameObject.AddComponent<FsUIPointerDownHandler>();
                caseView.sliderTime.gameObject.AddComponent<FsUIPointerUpHandler>();
            });

            // Activate comes last, after every reference above is in place.
            scene.Activate();
        }

        static FsUIMenuItem MenuItem(string name, FsUIViewController screen, MainMenuViewController mainMenu)
        {
            // Each tab's ToggleButton is created as a child of the menu's main panel.
            return new FsUIMenuItem { tabButton = (ToggleButton)SceneBuilder.Widget(name, typeof(ToggleButton), mainMenu.mainPanel.transform, 0), viewController = screen };
        }

        /// <summary>A table cell prefab: the cell, its selectable and its widgets.</summary>
        static GameObject Cell<T>(string name, System.Action<T> finish = null) where T : FsUITableViewCell
        {
            return SceneBuilder.Prefab(name, go =>
            {
                T cell = go.AddComponent<T>();
                // The selectable gets an Image as its target graphic, so the cell's highlight
                // states show on that image.
                cell.selectable = go.AddComponent<FsUITableViewCellSelectable>();
                cell.selectable.targetGraphic = go.AddComponent<Image>();
                SceneBuilder.Fill(cell, go.transform, 1, "selectable");
                // finish runs after Fill, so callbacks can reach the cell's widgets.
                finish?.Invoke(cell);
            });
        }

        /// <summary>A 360 view on go; its setup is made when it is first initialized.</summary>
        static Video360View VideoView360(GameObject go)
        {
            Video360View view = go.AddComponent<Video360View>();
            SceneBuilder.Fill(view, go.transform, 1, "setup");
            // Every 360 view points at the same setup prefab.
            view.videoView360SetupPrefab = SetupPrefab.transform;
            return view;
        }

        /// <summary>
        /// Cache for SetupPrefab: the ??= builds the prefab on first use, and later calls return
        /// the same object.
        /// </summary>
        static GameObject setupPrefab;

        /// <summary>The camera and the sphere that a 360 video is applied to.</summary>
        static GameObject SetupPrefab => setupPrefab ??= SceneBuilder.Prefab("Video360Setup", go =>
        {
            Video360Setup setup = go.AddComponent<Video360Setup>();
            setup.camera = SceneBuilder.Child("Camera", go.transform).AddComponent<Camera>();
            setup.applyToMesh = SceneBuilder.Child("Sphere", go.transform).AddComponent<ApplyToMesh>();
            setup.applyToMesh.gameObject.AddComponent<MeshRenderer>();
        });
    }
}
