/*
 * Plays a procedure case, which is a list of steps where each step has several camera videos,
 * through the shared VideoManager singleton. When the view appears, ShowProcedureCase builds one
 * thumbnail view per camera of the first step and registers them in player slots 1 to n. Slot 0 is
 * kept for the main view. ShowProcedureStep then loads a step's thumbnails, and
 * ShowMainProcedureStepVideo puts either the 2D or the 360 main view into slot 0. Handlers for
 * buttons, the slider and VideoManager events are attached on appear and detached on disappear,
 * and the players and views are released on disappear as well. The fullscreen toggles save a
 * panel's RectTransform values and restore them later.
 */
using System;
using System.Threading.Tasks;
using JalviZa.ViewControllers;
using JaltaTra.BusinessLayer.Models;
using TeldeVik.Helpers;
using TeldeVik.MvcGui;
using EllaBex.AwaitHelpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalviZa.ViewControllers
{
	public class ProcedureCaseViewController : FsUIViewController
	{

		/// <summary>
		/// Must be set before the view appears, because ShowProcedureCase reads it right away.
		/// </summary>
		public ProcedureCase ProcedureCase { get; set; }
		public int CurrentStepIndex { get; set; }

		private ProcedureStep currentProcedureStep;
		/// <summary>
		/// The setter keeps CurrentStepIndex in sync by looking the step up in ProcedureCase.Steps.
		/// Assigning null, as ViewWillDisappear does, yields the IndexOf not-found result.
		/// ProcedureCase must be non-null whenever this is set.
		/// </summary>
		public ProcedureStep CurrentProcedureStep
		{
			get => currentProcedureStep;
			set {
				currentProcedureStep = value;
				CurrentStepIndex = ProcedureCase.Steps.IndexOf(currentProcedureStep);
			}
		}
		/// <summary>
		/// Both resolutions are read from the case at the start of ShowProcedureCase. Thumbnails
		/// load at ThumbnailResolution, and the main view loads at FullResolution.
		/// </summary>
		public VideoResolution ThumbnailResolution { get; private set; }
		public VideoResolution FullResolution { get; private set; }

		[Header("Video")]
		public Transform videoView2dPrefab;
		public Transform videoView360Prefab;
		public Transform thumbnailPanel;
		public VideoViewBase mainVideoView2d;
		public VideoViewBase mainVideoView360;
		public RawImage mainVideoView360RawImage;
		public RenderHeads.Media.AVProVideo.DisplayUGUI[] thumbnailVideoViews;
		/// <summary>
		/// Replaced in ShowProcedureCase with one view per camera of the first step. Entry i is
		/// registered in VideoManager slot i + 1.
		/// </summary>
		public VideoViewBase[] videoViews;

		/// <summary>
		/// Records whether playback was running when the application lost focus, so that regaining
		/// focus only restarts players that were playing.
		/// </summary>
		bool wasPlayingOnLostFocus = false;

		[Header("Steps")]
		public FsUIContainerView stepsContainerView;

		[Header("Info")]
		public FsUIContainerView infoContainerView;

		bool isMainViewFullscreen = false;
		bool isInfoViewFullscreen = false;
		/// <summary>
		/// The three infoView fields are captured when the info panel goes fullscreen and written
		/// back when it leaves. A restore only holds real values after an earlier fullscreen call.
		/// </summary>
		Vector2 infoViewSizeDelta;
		Vector2 infoViewAnchorsMin;
		Vector2 infoViewAnchorsMax;

		/// <summary>
		/// Saved when the main video panel goes fullscreen and restored when it leaves.
		/// </summary>
		Vector2 mainViewSizeDelta;
		Vector2 mainViewAnchoredPosition;
		public Sprite maximizeSprite;
		public Sprite minimizeSprite;

		[Header("UI")]
		public RectTransform mainVideoPanel;
		public RectTransform sidePanel;
		public TMPro.TextMeshProUGUI lblCaseName;
		public Button btnBack;
		public Button btnFullscreen;
		public Button btnPlay;
		public GameObject imgPlay;
		public GameObject imgPauze;
		public Slider sliderTime;
		public TMPro.TextMeshProUGUI lblCurrentTime;
		public TMPro.TextMeshProUGUI lblTotalTime;
		public RectTransform loadingPanel;
		public Button btnZoomIn;
		public Button btnZoomOut;

		/// <summary>
		/// True while the pointer is held on the time slider. It stops playback time updates from
		/// moving the slider under the user's finger.
		/// </summary>
		bool isScrubbing = false;

        #region ViewDidLoad   
        protected override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        protected override void ViewWillAppear()
        {
            base.ViewWillAppear();

			// Clears the time display left over from an earlier case before any video has loaded.
			sliderTime.value = sliderTime.minValue;
			lblCurrentTime.text = "00:00";
			lblTotalTime.text = "00:00";

			// The main menu is put into fullscreen here and taken out again in ViewWillDisappear.
			var mainMenuVC = SingletonGameObject<FsUIViewManager>.Instance.GetViewController("MainMenuViewController") as MainMenuViewController;
			mainMenuVC.SetFullscreen(true);
        }

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // ShowProcedureCase is not awaited. It returns at its first delay, so AddEventHandlers
            // runs before the steps and videos are set up.
            ShowProcedureCase();
            AddEventHandlers();
        }

        protected override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            RemoveEventHandlers();
            // Pauses first, then releases the main views, the thumbnails and finally the manager.
            // Clearing CurrentProcedureStep afterwards matters: ShowProcedureStep skips a step
            // whose ID matches the current one, so reopening the same case would otherwise not
            // load its first step.
            SingletonGameObject<VideoManager>.Instance.PauzeVideos();
            mainVideoView2d.Release();
            mainVideoView360.Release();
            for (int i = 0; i < videoViews.Length; i++)
            {
                videoViews[i].Release();
            }
            SingletonGameObject<VideoManager>.Instance.Release();
			CurrentProcedureStep = null;

			var mainMenuVC = SingletonGameObject<FsUIViewManager>.Instance.GetViewController("MainMenuViewController") as MainMenuViewController;
			mainMenuVC.SetFullscreen(false);
		}

        protected override void ViewDidDisappear()
        {
            // Destroys the thumbnail instances created in ShowProcedureCase, so the next
            // appearance does not add a second set.
            thumbnailPanel.transform.DestroyChildren();
            base.ViewDidDisappear();
        }

        /// <summary>
        /// Unity focus callback. Losing focus records the play state and pauses. Regaining focus
        /// calls ScrubAllPlayers only when playback had been running.
        /// </summary>
        void OnApplicationFocus(bool focus)
        {
            Debug.Log("OnApplicationFocus: focus = " + focus);
            if (focus)
            {
                if(wasPlayingOnLostFocus)
				{
                    SingletonGameObject<VideoManager>.Instance.ScrubAllPlayers(0.2f);
				}
            }
            else
            {
                wasPlayingOnLostFocus = SingletonGameObject<VideoManager>.Instance.IsPlaying();
                SingletonGameObject<VideoManager>.Instance.PauzeVideos();
            }
        }
		#endregion

		#region EventHandlers
		/// <summary>
		/// Subscriptions for the step list, the info panel and the thumbnail clicks are made in
		/// ShowProcedureCase and ShowProcedureStep instead. RemoveEventHandlers undoes all of them.
		/// </summary>
		void AddEventHandlers()
        {
            Debug.LogWarning("AddEventHandlers");
            btnBack.onClick.AddListener(HandleButtonBackClick);
			btnFullscreen.onClick.AddListener(HandleButtonFullscreenClick);
            btnPlay.onClick.AddListener(HandleButtonPlayClick);
            btnZoomIn.onClick.AddListener(HandleButtonZoomInClick);
            btnZoomOut.onClick.AddListener(HandleButtonZoomOutClick);
			sliderTime.onValueChanged.AddListener(HandleSliderTimeValueChanged);
            sliderTime.GetComponent<FsUIPointerDownHandler>().OnPointerDowned += HandleSliderTime_OnPointerDowned;
            sliderTime.GetComponent<FsUIPointerUpHandler>().OnPointerUpped += HandleSliderTime_OnPointerUp;

            SingletonGameObject<JalviZa.VideoManager>.Instance.OnUpdateVideoTime += VideoManager_OnUpdateVideoTime;
            SingletonGameObject<JalviZa.VideoManager>.Instance.OnPlayStateChanged += VideoManager_OnPlayStateChanged;
            SingletonGameObject<JalviZa.VideoManager>.Instance.OnVideosLoaded += VideoManager_OnVideosLoaded;
        }

        /// <summary>
        /// RemoveAllListeners clears every listener on these buttons and the slider, not only the
        /// ones added in AddEventHandlers.
        /// </summary>
        void RemoveEventHandlers()
        {
            (stepsContainerView.ViewController as ProcedureStepsTableViewController).OnProcedureStepSelected -= ProcedureStepsTVC_OnProcedureStepSelected;
            (infoContainerView.ViewController as ProcedureCaseInformationViewController).OnFullscreenClicked -= InfoTVC_OnFullscreenClicked;
            
            for (int i = 0; i < videoViews.Length; i++)
            {
                videoViews[i].OnVideoViewBaseClicked -= Handle_OnVideoViewBaseClicked;
            }
            btnBack.onClick.RemoveAllListeners();
			btnFullscreen.onClick.RemoveAllListeners();
            btnPlay.onClick.RemoveAllListeners();
            btnZoomIn.onClick.RemoveAllListeners();
            btnZoomOut.onClick.RemoveAllListeners();
			sliderTime.onValueChanged.RemoveAllListeners();
            sliderTime.GetComponent<FsUIPointerDownHandler>().OnPointerDowned -= HandleSliderTime_OnPointerDowned;
            sliderTime.GetComponent<FsUIPointerUpHandler>().OnPointerUpped -= HandleSliderTime_OnPointerUp;

            SingletonGameObject<JalviZa.VideoManager>.Instance.OnUpdateVideoTime -= VideoManager_OnUpdateVideoTime;
            SingletonGameObject<JalviZa.VideoManager>.Instance.OnPlayStateChanged -= VideoManager_OnPlayStateChanged;
            SingletonGameObject<JalviZa.VideoManager>.Instance.OnVideosLoaded -= VideoManager_OnVideosLoaded;
        }
		#endregion

		#region showProcedure
		async Task ShowProcedureCase()
        {
            // After the delay, execution is moved back to Unity's main thread before any scene
            // object or UI element is touched.
            await Task.Delay(100);
            await new WaitForMainThread();

            ThumbnailResolution = ProcedureCase.GetThumbnailResolution();
            FullResolution = ProcedureCase.GetFullResolution();

			// Marks no step as current. ShowProcedureStep then sets the real index through the
			// CurrentProcedureStep setter.
			CurrentStepIndex = -1;

			lblCaseName.text = ProcedureCase.Name;

            var procedureStepsTVC = stepsContainerView.ViewController as ProcedureStepsTableViewController;

            procedureStepsTVC.SetProcedureSteps(ProcedureCase.Steps);
            procedureStepsTVC.OnProcedureStepSelected += ProcedureStepsTVC_OnProcedureStepSelected;

            await new WaitForMainThread();

            SingletonGameObject<VideoManager>.Instance.SetTimeSlider(sliderTime);

            // The thumbnail layout is built from the first step only. So the case needs at least
            // one step, and every step is expected to list its cameras in the same order and
            // count.
            var stepVideos = ProcedureCase.Steps[0].GetVideos(ThumbnailResolution);//all videos should have same timings
            var nVideos = stepVideos.Count;
            SingletonGameObject<VideoManager>.Instance.InitializeMediaPlayers(nVideos);

            videoViews = new VideoViewBase[nVideos];
            // Instantiates the 2D or 360 prefab under thumbnailPanel, depending on the camera
            // type. It then hooks the click so that a thumbnail can be promoted to the main view.
            for (int i = 0; i < nVideos; i++)
            {
                if (stepVideos[i].CameraViewpoint.MyCameraType == CameraViewpoint.CameraType.Video2d)
                {
                    videoViews[i] = Instantiate(videoView2dPrefab, thumbnailPanel).GetComponentInChildren<VideoViewBase>();
                }
                else if (stepVideos[i].CameraViewpoint.MyCameraType == CameraViewpoint.CameraType.Video360)
                {
                    videoViews[i] = Instantiate(videoView360Prefab, thumbnailPanel).GetComponentInChildren<VideoViewBase>();
                }
                
                videoViews[i].OnVideoViewBaseClicked += Handle_OnVideoViewBaseClicked;
            }
            // Registers each thumbnail in slot i + 1, because slot 0 belongs to the main view. 360
            // thumbnails are registered with a fixed 320 by 180 size, while the main 360 view
            // passes its measured size.
            for (int i = 0; i < nVideos; i++)
            {
                if (stepVideos[i].CameraViewpoint.MyCameraType == CameraViewpoint.CameraType.Video2d)
                {
                    SingletonGameObject<VideoManager>.Instance.RegisterVideoView(i + 1, stepVideos[i].CameraViewpointID, stepVideos[i].CameraViewpoint.Name, videoViews[i]);
                }
                else if (stepVideos[i].CameraViewpoint.MyCameraType == CameraViewpoint.CameraType.Video360)
                {
                    Video360View video360View = videoViews[i] as Video360View;
                    SingletonGameObject<VideoManager>.Instance.Register360VideoView(i + 1, stepVideos[i].CameraViewpointID, stepVideos[i].CameraViewpoint.Name, video360View, 320, 180);
                }
            }

            // Not awaited. The first step starts loading and the method returns.
            ShowProcedureStep(ProcedureCase.Steps[0]);
        }

        /// <summary>
        /// The event carries an int identifying the clicked video. It is resolved against the
        /// current step at full resolution and shown in the main view.
        /// </summary>
        private void Handle_OnVideoViewBaseClicked(object sender, GenericEventArgs<int> e)
        {
            ProcedureStepVideo stepVideo = CurrentProcedureStep.GetVideo(e.EventData, FullResolution);

            ShowMainProcedureStepVideo(stepVideo);
        }

        void ShowError(string message)
        {
            var popupVC = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
            popupVC.SetTitle("Error");
            popupVC.SetMessage(message);
            popupVC.AddCancelButton("Cancel");
        }

        /// <summary>
        /// Returns early when the requested step has the same ID as the current one, which avoids
        /// reloading on a repeated selection. Otherwise it shows the loading panel and waits one
        /// frame. It then updates the info panel, closes the old videos and waits again. Next it
        /// loads the thumbnails, and last it loads the step's first full-resolution video as the
        /// main view with initialPlay. VideoManager_OnVideosLoaded hides the loading panel.
        /// </summary>
        private async Task ShowProcedureStep(ProcedureStep step)
        {
            if (currentProcedureStep != null && step.ID == currentProcedureStep.ID)
                return;
                        
            CurrentProcedureStep = step;

            ShowLoadingScreen();

            await new WaitForNextFrame();

            var infoTVC = infoContainerView.ViewController as ProcedureCaseInformationViewController;
            infoTVC.SetProcedureStep(CurrentProcedureStep);
            // Removing the handler before adding it keeps exactly one subscription, even though
            // this runs for every step shown.
            infoTVC.OnFullscreenClicked -= InfoTVC_OnFullscreenClicked;
            infoTVC.OnFullscreenClicked += InfoTVC_OnFullscreenClicked;

            SingletonGameObject<VideoManager>.Instance.CloseVideos();

            await Task.Delay(100);
            await new WaitForMainThread();

            var procedurestepvideos_full = step.GetVideos(FullResolution);
            var procedurestepvideos_thumb = step.GetVideos(ThumbnailResolution);
            // Index i drives both slot i + 1 and videoViews[i]. It therefore relies on this step
            // listing its cameras in the same order as the first step. 360 thumbnails also get the
            // step's starting latitude and longitude.
            for (int i = 0; i < procedurestepvideos_thumb.Count; i++)
            {
                SingletonGameObject<VideoManager>.Instance.LoadStepVideo(i + 1, procedurestepvideos_thumb[i]);
                if (procedurestepvideos_thumb[i].CameraViewpoint.MyCameraType == CameraViewpoint.CameraType.Video360)
                {
                    Video360View video360View = videoViews[i] as Video360View;
                    video360View.SetInitialRotation(procedurestepvideos_thumb[i].InitialLat, procedurestepvideos_thumb[i].InitialLon);
                }
            }

            var mainvideo = procedurestepvideos_full[0];
            ShowMainProcedureStepVideo(mainvideo, initialPlay: true);
        }

        /// <summary>
        /// Notes whether playback was running and pauses. It then releases and hides whichever main
        /// view does not match the camera type. The matching view is registered in slot 0 and its
        /// zoom is reset.
        /// </summary>
        void ShowMainProcedureStepVideo(ProcedureStepVideo stepVideo, bool initialPlay = false)
        {
            bool wasPlaying = SingletonGameObject<VideoManager>.Instance.IsPlaying();
            SingletonGameObject<VideoManager>.Instance.PauzeVideos();
            if (stepVideo.CameraViewpoint.MyCameraType == CameraViewpoint.CameraType.Video2d)
            {
                mainVideoView360.Release();
                mainVideoView360.Hide();
                mainVideoView2d.Show();
                SingletonGameObject<VideoManager>.Instance.RegisterVideoView(0, stepVideo.CameraViewpointID, stepVideo.CameraViewpoint.Name, mainVideoView2d);
                mainVideoView2d.ResetZoom();
            }
            else if (stepVideo.CameraViewpoint.MyCameraType == CameraViewpoint.CameraType.Video360)
            {
                mainVideoView2d.Release();
                mainVideoView2d.Hide();
                Video360View video360View = (mainVideoView360 as Video360View);
                video360View.Show();
                var vidSize = video360View.GetViewSize();
                SingletonGameObject<VideoManager>.Instance.Register360VideoView(0, stepVideo.CameraViewpointID, stepVideo.CameraViewpoint.Name, video360View, (int)vidSize.x, (int)vidSize.y);
                video360View.SetInitialRotation(stepVideo.InitialLat, stepVideo.InitialLon);
                mainVideoView360.ResetZoom();
            }
            // With initialPlay, the flags ask for playback once the video is loaded and no seek,
            // which is used when a new step starts. Otherwise, for a camera switch, the main
            // player's current time is saved first. The flags then request a seek to it after
            // loading, and playback resumes afterwards only if it was running before the switch.
            if (initialPlay)
            {
                SingletonGameObject<VideoManager>.Instance.TriggerPlayOnVideoLoaded = true;
                SingletonGameObject<VideoManager>.Instance.TriggerSeekMainOnVideoLoaded = false;
                SingletonGameObject<VideoManager>.Instance.TriggerPlayOnSeekFinished = false;
            }
            else
            {
                SingletonGameObject<VideoManager>.Instance.TriggerPlayOnVideoLoaded = false;
                SingletonGameObject<VideoManager>.Instance.TriggerSeekMainOnVideoLoaded = true;
                SingletonGameObject<VideoManager>.Instance.TriggerPlayOnSeekFinished = wasPlaying;
                SingletonGameObject<VideoManager>.Instance.SaveMainPlayerCurrentTime();
            }
            SingletonGameObject<VideoManager>.Instance.LoadStepVideo(0, stepVideo, acquireMainPlayer: true);
        }
        #endregion

        #region UiEventHandlers
        /// <summary>
        /// Not awaited. A newer selection can start before the previous step has finished its
        /// delays.
        /// </summary>
        void ProcedureStepsTVC_OnProcedureStepSelected(object sender, GenericEventArgs<ProcedureStep> e)
        {
            ShowProcedureStep(e.EventData);
        }

        void InfoTVC_OnFullscreenClicked(object sender, EventArgs e)
        {
            SetFullscreenInfo(!isInfoViewFullscreen);
        }

        /// <summary>
        /// Going fullscreen moves the side panel to the last sibling so it draws on top, then lifts
        /// the loading panel above it. It saves the anchors and size, pins both anchors to the
        /// top-right corner and sizes the info view to mainPanel's rect. Leaving fullscreen writes
        /// the saved values back. The width is passed to the info controller in both cases.
        /// </summary>
        void SetFullscreenInfo(bool fullscreen)
        {
            if (fullscreen)
            {
                sidePanel.transform.SetAsLastSibling();
                SetLoadingOnTop();
                infoViewSizeDelta = infoContainerView.rectTransform.sizeDelta;
                infoViewAnchorsMin = infoContainerView.rectTransform.anchorMin;
                infoViewAnchorsMax = infoContainerView.rectTransform.anchorMax;
                infoContainerView.rectTransform.anchorMin = new Vector2(1, 1);
                infoContainerView.rectTransform.anchorMax = new Vector2(1, 1);
                infoContainerView.rectTransform.sizeDelta = new Vector2(mainPanel.rectTransform.rect.width, mainPanel.rectTransform.rect.height);
            }
            else
            {
                infoContainerView.rectTransform.anchorMin = infoViewAnchorsMin;
                infoContainerView.rectTransform.anchorMax = infoViewAnchorsMax;
                infoContainerView.rectTransform.sizeDelta = infoViewSizeDelta;
            }
            (infoContainerView.ViewController as ProcedureCaseInformationViewController).SetFullscreen(fullscreen, mainPanel.rectTransform.rect.width);
            isInfoViewFullscreen = fullscreen;
        }

		void HandleButtonFullscreenClick()
		{
			SetFullscreenMainVideo(!isMainViewFullscreen);
		}

		/// <summary>
		/// Mirrors SetFullscreenInfo but also zeroes the anchored position. On restore, the anchors
		/// are set to stretch from (0,0) to (1,1) instead of being saved, so the panel is assumed
		/// to stretch normally. The button sprite switches between maximize and minimize.
		/// </summary>
		void SetFullscreenMainVideo(bool fullscreen)
		{
			if(fullscreen)
			{
                mainVideoPanel.transform.SetAsLastSibling();
                SetLoadingOnTop();
				mainViewSizeDelta = mainVideoPanel.sizeDelta;
				mainViewAnchoredPosition = mainVideoPanel.anchoredPosition;
				mainVideoPanel.anchorMin = new Vector2(1, 1);
				mainVideoPanel.anchorMax = new Vector2(1, 1);
				mainVideoPanel.sizeDelta = new Vector2(mainPanel.rectTransform.rect.width, mainPanel.rectTransform.rect.height);
                mainVideoPanel.anchoredPosition = Vector2.zero;
				btnFullscreen.image.sprite = minimizeSprite;
			}
			else
			{
				mainVideoPanel.anchorMin = new Vector2(0, 0);
				mainVideoPanel.anchorMax = new Vector2(1, 1);
				mainVideoPanel.sizeDelta = mainViewSizeDelta;
                mainVideoPanel.anchoredPosition = mainViewAnchoredPosition;
				btnFullscreen.image.sprite = maximizeSprite;
			}
			isMainViewFullscreen = fullscreen;
		}

        /// <summary>
        /// Keeps the loading panel drawn above any panel that was just moved to the last sibling.
        /// </summary>
        void SetLoadingOnTop()
        {
            loadingPanel.transform.SetAsLastSibling();
        }

        void HandleButtonBackClick()
        {
            Hide();
        }

        /// <summary>
        /// Toggles playback based on the manager's current state. The icons update through
        /// OnPlayStateChanged, not here.
        /// </summary>
        void HandleButtonPlayClick()
        {
            if(SingletonGameObject<JalviZa.VideoManager>.Instance.IsPlaying())
            {
				SingletonGameObject<JalviZa.VideoManager>.Instance.PauzeVideos();
			}
			else
			{
				SingletonGameObject<JalviZa.VideoManager>.Instance.PlayVideos();
            }
        }

        /// <summary>
        /// Zooms whichever main view is visible, checking the 2D view first. Zoom out uses the same
        /// step with a negative sign.
        /// </summary>
        void HandleButtonZoomInClick()
        {
            if (mainVideoView2d.IsVisible)
                mainVideoView2d.ZoomCenter(20);
            else if (mainVideoView360.IsVisible)
            {
                mainVideoView360.ZoomCenter(20);
            }
        }

        void HandleButtonZoomOutClick()
        {
            if (mainVideoView2d.IsVisible)
                mainVideoView2d.ZoomCenter(-20);
            else if(mainVideoView360.IsVisible)
            {
                mainVideoView360.ZoomCenter(-20);
            }
        }
		#endregion

		#region VideoManagerEvents
		void VideoManager_OnVideosLoaded(object sender, VideoLoadEventArgs e)
        {
            HideLoadingScreen();
        }

        /// <summary>
        /// The slider follows playback except during a scrub. The time labels update either way.
        /// </summary>
        void VideoManager_OnUpdateVideoTime(object sender, VideoPlayingEventArgs e)
		{
			if(!isScrubbing)
            {
                sliderTime.normalizedValue = e.PlayTimeNormalized;
            }
            UpdateCurrentTime(e.PlayTimeMs);
		}

        /// <summary>
        /// Truncates milliseconds to whole seconds. For example, 75900 ms gives 75 s, shown as
        /// "01:15", and 3725000 ms gives 3725 s, which reaches one hour and so shows "1:02:05". The
        /// total label uses the same rule on CurrentClipDurationMs.
        /// </summary>
        void UpdateCurrentTime(float ms)
        {
            TimeSpan timeSpan = new TimeSpan(0, 0, (int)(ms / 1000));
            lblCurrentTime.text = timeSpan.ToString(timeSpan.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss");

            TimeSpan totalTime = new TimeSpan(0, 0, (int)(SingletonGameObject<JalviZa.VideoManager>.Instance.CurrentClipDurationMs/1000));
            lblTotalTime.text = totalTime.ToString(totalTime.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss");
        }

		void HandleSliderTimeValueChanged(float arg0)
		{
		}

        /// <summary>
        /// Pointer down and pointer up bracket a scrub. The local flag and the manager's scrub
        /// state are switched together.
        /// </summary>
        void HandleSliderTime_OnPointerDowned(object sender, GenericEventArgs<PointerEventData> e)
        {
            isScrubbing = true;
            SingletonGameObject<JalviZa.VideoManager>.Instance.StartScrubbing();
        }

        void HandleSliderTime_OnPointerUp(object sender, GenericEventArgs<PointerEventData> e)
        {
            isScrubbing = false;

            SingletonGameObject<JalviZa.VideoManager>.Instance.StopScrubbing();
        }

        void VideoManager_OnPlayStateChanged(object sender, VideoPlayStateEventArgs e)
        {
            CheckPlayButton(e.IsPlaying);
        }

        /// <summary>
        /// Shows the play icon while paused and the pause icon while playing.
        /// </summary>
        void CheckPlayButton(bool isPlaying)
        {
            imgPlay.SetActive(!isPlaying);
            imgPauze.SetActive(isPlaying); 
        }
        #endregion

        /// <summary>
        /// Shown at the start of ShowProcedureStep and hidden when VideoManager reports its videos
        /// loaded.
        /// </summary>
        void ShowLoadingScreen()
        {
            loadingPanel.gameObject.SetActive(true);
        }

        void HideLoadingScreen()
        {
            loadingPanel.gameObject.SetActive(false);
        }
    }
}
