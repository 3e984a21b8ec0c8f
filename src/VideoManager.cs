/*
 * Keeps several AVPro MediaPlayer instances in step so that multiple video feeds play together.
 * One unmuted main player supplies the sound, the clip duration and the time base, and the other
 * players are muted followers. Players are created under this object and handed to views by index.
 * They are then loaded from file, and their ReadyToPlay, FirstFrameReady and FinishedSeeking
 * events all go to one handler. Depending on the Trigger flags set by callers, that handler either
 * plays after a buffering delay or seeks every player to a saved time and plays once none is still
 * seeking. Scrubbing pauses everything, seeks only the main player while the slider moves, and on
 * release seeks the followers to the main player's time.
 */
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using TeldeVik.Helpers;
using EllaBex.AwaitHelpers;
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace JalviZa;

/// <summary>
/// Class used to manage all MediaPlayers and UI Views
/// </summary>
public class VideoManager : SingletonGameObject<VideoManager>
{
    /// <summary>
    /// Cloned once per player by InitializeMediaPlayer, as a child of this object.
    /// </summary>
    public MediaPlayer mediaPlayerPrefab;
    /// <summary>
    /// Index 0 is the main player. Views, LoadStepVideo and IsPlaying all address players by their
    /// position in this list.
    /// </summary>
    List<MediaPlayer> mediaPlayers = new List<MediaPlayer>();
    private MediaPlayer mainMediaPlayer;
    /// <summary>
    /// Per-player flag set to true when that player raises FinishedSeeking.
    /// </summary>
    Dictionary<MediaPlayer, bool> seekFinishedDict = new Dictionary<MediaPlayer, bool>();
    /// <summary>
    /// Time in milliseconds captured by SaveMainPlayerCurrentTime and used by the seek-after-load
    /// path.
    /// </summary>
    private float mainPlayerCurrentTimeMs;
    private bool firstVideoLoaded;

    /// <summary>
    /// Used to instruct to start playing the media once all are loaded.
    /// </summary>
    public bool TriggerPlayOnVideoLoaded { get; set; }

    /// <summary>
    /// Used to instruct to seek the saved main player time once all media are loaded.
    /// </summary>
    public bool TriggerSeekMainOnVideoLoaded { get; set; }

    /// <summary>
    /// Used to instruct to start playing the media once all are seeked.
    /// </summary>
    public bool TriggerPlayOnSeekFinished { get; set; }

    public event EventHandler<VideoLoadEventArgs> OnVideosLoaded;
    public event EventHandler<VideoPlayStateEventArgs> OnPlayStateChanged;

    public event EventHandler<VideoPlayingEventArgs> OnUpdateVideoTime;

    /// <summary>
    /// Creates count + 1 players: the main one at index 0, then count followers at 1..count, so
    /// count 3 gives MediaPlayer0 to MediaPlayer3. Must run before any register or load call,
    /// because those index into mediaPlayers.
    /// </summary>
    public void InitializeMediaPlayers(int count)
    {
        InitializeMediaPlayer(0);   // Create main media player
        for (int i = 0; i < count; i++)
        {
            InitializeMediaPlayer(i + 1);   // Create other media players
        }
    }

    private void InitializeMediaPlayer(int index)
    {
        MediaPlayer mp = Instantiate(mediaPlayerPrefab, transform);
        // The name uses the list count before the add, so it matches the player's index when the
        // list starts empty.
        mp.name = "MediaPlayer" + mediaPlayers.Count.ToString();

        if (index == 0)
        {
            // Main MediaPlayer plays the sound
            mainMediaPlayer = mp;
            mp.m_Muted = false;
        }
        else
        {
            // All other MediaPlayers are muted
            mp.m_Muted = true;
        }

        // Every player, not only the main one, reports to this handler, which tells them apart by
        // comparing against mainMediaPlayer.
        mp.Events.AddListener(HandleMainMediaPlayerEvent);
        mediaPlayers.Add(mp);
        seekFinishedDict.Add(mp, false);
        // Keeps playback running while the application is paused.
        mp.PauseMediaOnAppPause = false;
    }

    /// <summary>
    /// Function to register a video source to register to a videoview
    /// </summary>
    public void RegisterVideoView(int index, int viewpointId, string viewpointName, VideoViewBase videoView)
    {
        // index must be a valid position in mediaPlayers, so InitializeMediaPlayers has to have
        // run first.
        videoView.Initialize(mediaPlayers[index], index, viewpointId,viewpointName);
    }

    /// <summary>
    /// Function to register a video source to register to a 360videoview
    /// </summary>
    public void Register360VideoView(int index, int viewpointId, string viewpointName, Video360View videoView, int width, int height)
    {
        videoView.Initialize(mediaPlayers[index], index, viewpointId, viewpointName);
        // Sizes the 360 view's render texture after the player has been attached.
        videoView.InitializeRenderTexture(width, height);
    }

    /// <summary>
    /// Register Video Composite View
    /// </summary>
    public void RegisterCompositeView(int index, ProcedureStepVideo videoStep, VideoCompositeView compositeVideoView)
    {
        // Picks 360 or 2D display mode from the camera type of the step's viewpoint.
        if (videoStep.CameraViewpoint.MyCameraType == CameraViewpoint.CameraType.Video360)
        {
            // Video from 360 Camera
            compositeVideoView.Enable360View();
        }
        else
        {
            // Video from Normal Camera
            compositeVideoView.Enable2DView();
        }
    }

    /// <summary>
    /// Function to load a video step to the mediaplayer index
    /// </summary>
    public async Task LoadStepVideo(int index, ProcedureStepVideo videoStep, bool acquireMainPlayer = false)
    {
        MediaPlayer mp = mediaPlayers[index];

        // In case we are restarting a procedure
        mp.Control.Stop();
        mp.Control.CloseVideo();

        bool autoPlay = false;
        // autoPlay is false, so playback starts only through PlayVideos and all players can start
        // together once loaded.
        mp.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoStep.VideoFileAbsolutePath, autoPlay);
    }

    /// <summary>
    /// Handles Event
    /// </summary>
    private void HandleMainMediaPlayerEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
    {
        if (eventType == MediaPlayerEvent.EventType.ReadyToPlay)
        {
            // Check main media player ready
            if (mediaPlayer == mainMediaPlayer)
            {
                firstVideoLoaded = true;
                // The main player's duration is the base for normalized time and scrub positions.
                CurrentClipDurationMs = mainMediaPlayer.Info.GetDurationMs();
                Debug.Log("CurrentClipDurationMs = " + CurrentClipDurationMs);
            }
            // Every ReadyToPlay, from any player, rechecks the whole set, because the last player
            // to become ready may be a follower.
            CheckMediaPlayersReadyToPlay();
        }

        if (eventType == MediaPlayerEvent.EventType.FirstFrameReady && mediaPlayer == mainMediaPlayer)
        {
            // Some videos don;t trigger ReadyToPlay, so we check one here
            firstVideoLoaded = true;
            CurrentClipDurationMs = mainMediaPlayer.Info.GetDurationMs();
        }

        // We put the bool in a dict for when we have more than 2 videos.
        if(eventType == MediaPlayerEvent.EventType.FinishedSeeking)
        {
            // The dictionary entry must exist, which InitializeMediaPlayer guarantees by adding
            // every player.
            seekFinishedDict[mediaPlayer] = true;
            CheckSeekFinished();
        }
    }

    /// <summary>
    /// Returns true only when every player has an opened video; an empty list gives true.
    /// </summary>
    private bool AllLoaded()
    {
        bool allReady = true;
        foreach (MediaPlayer mp in mediaPlayers)
        {
            if (!mp.VideoOpened)
            {
                allReady = false;
                break;
            }
        }
        return allReady;
    }

    /// <summary>
    /// Returns true when no player reports IsSeeking; the per-player flags are not consulted here.
    /// </summary>
    private bool AllSeeked()
    {
        bool allSeeked = true;
        foreach (MediaPlayer mp in mediaPlayers)
        {
            if (mp.Control.IsSeeking())
            {
                allSeeked = false;
                break;
            }
        }
        return allSeeked;
    }

    /// <summary>
    /// Check all MediaPlayers are ready to play, if so fire an event.
    /// </summary>
    void CheckMediaPlayersReadyToPlay()
    {
        bool allLoaded = AllLoaded();

        // The play path wins over the seek path and returns early. Each flag is cleared before
        // acting so it fires once per request.
        if (allLoaded && TriggerPlayOnVideoLoaded)
        {
            TriggerPlayOnVideoLoaded = false;
            PlayVideosDelayed();
            return;
        }

        if(allLoaded && TriggerSeekMainOnVideoLoaded)
        {
            TriggerSeekMainOnVideoLoaded = false;
            // Seeks to the time stored by SaveMainPlayerCurrentTime; the caller sets
            // TriggerPlayOnSeekFinished if playback should follow.
            SeekAll(mainPlayerCurrentTimeMs);
        }
    }

    private void ResetSeekedList()
    {
        foreach (MediaPlayer mp in mediaPlayers)
        {
            seekFinishedDict[mp] = false;
        }
    }

    /// <summary>
    /// Acts only while TriggerPlayOnSeekFinished is set. It waits 100 ms, then returns to Unity's
    /// main thread before starting the players.
    /// </summary>
    private async Task CheckSeekFinished()
    {
        if (AllSeeked() && TriggerPlayOnSeekFinished)
        {
            TriggerPlayOnSeekFinished = false;

            await Task.Delay(100);
            await new WaitForMainThread();

            PlayVideos();
        }
    }

    public void SaveMainPlayerCurrentTime()
    {
        mainPlayerCurrentTimeMs = GetMainPlayerCurrentTime();
    }

    public float GetMainPlayerCurrentTime()
    {
        return mainMediaPlayer.Control.GetCurrentTimeMs();
    }

    /// <summary>
    /// Sends every player to the same time, then after 200 ms checks completion itself, in addition
    /// to the FinishedSeeking events.
    /// </summary>
    public async Task SeekAll(float timeMs)
    {
        foreach(MediaPlayer mp in mediaPlayers)
        {
            mp.Control.Seek(timeMs);
        }

        await Task.Delay(200);
        await new WaitForMainThread();

        CheckSeekFinished();
    }

    public bool IsPlaying()
    {
        // Index 0 is the main player, so this reflects the main player's state.
        return mediaPlayers[0].Control.IsPlaying();
    }

    /// <summary>
    /// Waits one second for buffering, raises OnVideosLoaded, then starts all players.
    /// </summary>
    private async Task PlayVideosDelayed()
    {
        // Important to wait for buffer to start playing smoothly.
        await Task.Delay(1000);
        await new WaitForMainThread();

        OnVideosLoaded?.Invoke(this, new VideoLoadEventArgs(true));
        PlayVideos();
    }

    /// <summary>
    /// Starts every player, raises a playing state change, and starts the periodic time updates.
    /// </summary>
    public void PlayVideos()
    {
        foreach (MediaPlayer mp in mediaPlayers)
        {
            mp.Play();
        }

        OnPlayStateChanged?.Invoke(this, new VideoPlayStateEventArgs(true));

        StartTimer();
    }

    /// <summary>
    /// Pauses every player and stops the timer, so no time updates are sent while paused.
    /// </summary>
    public void PauzeVideos()
    {
        foreach (MediaPlayer mp in mediaPlayers)
        {
            mp.Pause();
        }

        OnPlayStateChanged?.Invoke(this, new VideoPlayStateEventArgs(false));

        StopTimer();
    }

    public void CloseVideos()
    {
        foreach (MediaPlayer mp in mediaPlayers)
        {
            mp.Stop();
            mp.CloseVideo();
        }
    }

    /// <summary>
    /// Empties both collections and destroys the player objects; InitializeMediaPlayers must run
    /// again before further use.
    /// </summary>
    public void Release()
    {
        CloseVideos();
        seekFinishedDict.Clear();
        mediaPlayers.Clear();
        transform.DestroyChildren();
    }

    // ==============================================================================
    // TIMER STARTS HERE
    // ==============================================================================
    CancellationTokenSource timerCancellationTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Set when the main player raises ReadyToPlay or FirstFrameReady; all normalized times divide
    /// or multiply by it.
    /// </summary>
    public float CurrentClipDurationMs { get; private set; }

    float GetCurrentPlayTimeMs()
    {
        return mainMediaPlayer.Control.GetCurrentTimeMs();
    }

    float GetCurrentPlayTimeNormalized()
    {
        // Current time divided by duration, e.g. 30000 ms of 120000 ms gives 0.25.
        return GetCurrentPlayTimeMs() / CurrentClipDurationMs;
    }

    float GetCurrentPlayTimeMs(float normalizedTime)
    {
        // The inverse conversion: 0.25 × 120000 gives 30000 ms.
        return normalizedTime * CurrentClipDurationMs;
    }

    void StartTimer()
    {
        // Cancelling the previous loop first means that repeated PlayVideos calls leave only one
        // timer running.
        timerCancellationTokenSource.Cancel();
        timerCancellationTokenSource = new CancellationTokenSource();
        AwaitHelper.ExecuteRepeating(UpdateTime, JalviZaConstants.VideoUpdateTimeMs, timerCancellationTokenSource.Token);
    }

    void StopTimer()
    {
        timerCancellationTokenSource.Cancel();
        // A fresh source is needed because a cancelled one cannot be reused by the next
        // StartTimer.
        timerCancellationTokenSource = new CancellationTokenSource();
    }

    async void UpdateTime()
    {
        TimerTask();
    }

    async Task TimerTask()
    {
        // Switches to Unity's main thread before reading the player time and raising the event.
        await new WaitForMainThread();

        OnUpdateVideoTime?.Invoke(this, new VideoPlayingEventArgs(GetCurrentPlayTimeMs(), GetCurrentPlayTimeNormalized()));
    }

    void OnDestroy()
    {
        // Cancels the repeating update when this object is destroyed.
        StopTimer();
    }
    // ==============================================================================
    // TIMER ENDS HERE
    // ==============================================================================

    // ==============================================================================
    // SCRUBBING STARTS HERE
    // ==============================================================================
    Slider sliderTime;

    /// <summary>
    /// Must be called before scrubbing starts, since UpdateScrub and StopScrubbing read the slider.
    /// </summary>
    public void SetTimeSlider(Slider sliderTime)
    {
        this.sliderTime = sliderTime;
    }

    CancellationTokenSource scrubCancellationTokenSource = new CancellationTokenSource();
    
    /// <summary>
    /// Pauses all players, then polls the slider every VideoScrubTimeMs until StopScrubbing cancels
    /// the loop.
    /// </summary>
    public void StartScrubbing()
    {
        PauzeVideos();

        scrubCancellationTokenSource = new CancellationTokenSource();
        AwaitHelper.ExecuteRepeating(UpdateScrub, JalviZaConstants.VideoScrubTimeMs, scrubCancellationTokenSource.Token);
    }

    public void StopScrubbing()
    {
        scrubCancellationTokenSource.Cancel();

        // Slider fraction times duration, e.g. 0.5 × 120000 gives a seek target of 60000 ms.
        float scrubTime = sliderTime.normalizedValue * CurrentClipDurationMs;
        mainMediaPlayer.Control.SeekFast(scrubTime);

        // After a short delay the followers are sent to wherever the main player landed, and
        // playback resumes once the seeks end.
        ScrubAllPlayers(.1f);
    }

    public void UpdateScrub()
    {
        ScrubMainPlayer(sliderTime.normalizedValue);
    }

    public void ScrubMainPlayer(float normalizedTime)
    {
        // Skips this update while a previous seek is still running, so fast slider movement does
        // not pile up seeks.
        if (mainMediaPlayer.Control.IsSeeking())
            return;

        float scrubTime = normalizedTime * CurrentClipDurationMs;
        mainMediaPlayer.Control.SeekFast(scrubTime);
        // Reports the target time so that listeners follow the slider even though the players are
        // paused.
        OnUpdateVideoTime?.Invoke(this, new VideoPlayingEventArgs(scrubTime, normalizedTime));
    }

    public async Task ScrubAllPlayers(float delay = .1f)
    {
        // The delay is in seconds, so 0.1 means 100 ms.
        await new WaitForSeconds(delay);
        await new WaitForMainThread();

        TriggerPlayOnSeekFinished = true;
        // Uses the main player's actual time rather than the slider value, so the followers match
        // the main player.
        SeekAll(mainMediaPlayer.Control.GetCurrentTimeMs());
    }
    // ==============================================================================
    // SCRUBBING ENDS HERE
    // ==============================================================================
}
