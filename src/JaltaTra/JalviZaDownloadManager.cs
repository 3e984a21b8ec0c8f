using TeldeVik.Helpers;
using TeldeVik.RestClient;
using JaltaTra;
using JaltaTra.DataAccessLayer;
using JaltaTra.BusinessLayer.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using EllaBex;
using System.IO;

namespace JaltaTra
{
    /// <summary>
    /// JalviZaDownloadManager class to manage procedure case downloads
    /// </summary>
    public class JalviZaDownloadManager
    {
        #region Events

        /// <summary>
        /// Event for when a procedure case has been added to the download queue.
        /// </summary>
        public event EventHandler<ProcedureCaseDownloadAddedEventArgs> OnProcedureCaseDownloadAdded;

        /// <summary>
        /// Event for when a procedure case has been removed from the download queue.
        /// </summary>
        public event EventHandler<ProcedureCaseDownloadAddedEventArgs> OnProcedureCaseDownloadRemoved;

        /// <summary>
        /// Event that gets invoked when a procedure case could not be added to the download queue.
        /// </summary>
        public event EventHandler<ProcedureCaseDownloadErrorEventArgs> OnProcedureCaseDownloadError;

        /// <summary>
        /// Event that gets invoked when downloading.
        /// </summary>
        public event EventHandler<ProcedureCaseDownloadEventArgs> OnProcedureCaseDownload;

        /// <summary>
        /// Event that gets invoked when a procedure case has finished downloading.
        /// </summary>
        public event EventHandler<ProcedureCaseDownloadCompleteEventArgs> OnProcedureCaseDownloadComplete;

        #endregion

        #region Public Properties

        /// <summary>
        /// List of all the procedure cases to download, ordered by DownloadStartDate
        /// </summary>
        public List<ProcedureCase> procedureCasesToDownload;

        #endregion

        #region Private Fields

        /// <summary>
        /// The procedure case currently getting downloaded.
        /// </summary>
        private ProcedureCase currentDownloadProcedureCase;

        /// <summary>
        /// The step video currently getting downloaded.
        /// </summary>
        private ProcedureStepVideo currentDownloadProcedureStepVideo;

        /// <summary>
        /// CancellationTokenSource for this manager
        /// </summary>
        private CancellationTokenSource downloadServiceCancellationTokenSource;

        /// <summary>
        /// CancellationTokenSource for the current downloading task
        /// </summary>
        private CancellationTokenSource currentDownloadCancellationTokenSource;

        /// <summary>
        /// Task that repeatedly checks the download queue.
        /// </summary>
        private Task downloadsCheckTask;

        private bool isDownloading;

        /// <summary>
        /// ProcedureCase repository
        /// </summary>
        private ProcedureCaseDbRepository procedureCaseDbRepository;

        /// <summary>
        /// Image repository
        /// </summary>
        private ImageDbRepository imageDbRepository;

        /// <summary>
        /// ProcedureStepVideo repository
        /// </summary>
        private ProcedureStepVideoDbRepository procedureStepVideoDbRepository;

        /// <summary>
        /// Object to use as a lock
        /// </summary>
        private object downloadsLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// JalviZaDownloadManager constructor
        /// </summary>
        /// <param name="procedureCaseDbRepository"></param>
        /// <param name="imageDbRepository"></param>
        /// <param name="procedureStepVideoDbRepository"></param>
        public JalviZaDownloadManager(
            ProcedureCaseDbRepository procedureCaseDbRepository,
            ImageDbRepository imageDbRepository,
            ProcedureStepVideoDbRepository procedureStepVideoDbRepository)
        {
            this.procedureCaseDbRepository = procedureCaseDbRepository;
            this.imageDbRepository = imageDbRepository;
            this.procedureStepVideoDbRepository = procedureStepVideoDbRepository;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Start the download service
        /// Fetches the data needed to download and start the autoupdate for the downloads.
        /// </summary>
        public async Task StartDownloadService()
        {
            if (!JalviZaConstants.DownloadServiceEnabled)
            {
                return;
            }
            
            // unity might be starting after a fatal crash, we need to make sure to clean up our event listeners
            SingletonObject<JalviZaRestClient>.Instance.OnFileDownloadProgress -= RestClient_OnFileDownloadProgress;
            SingletonObject<JalviZaRestClient>.Instance.OnFileDownloadProgress += RestClient_OnFileDownloadProgress;

            await InitializeDownloads();
            StartDownloadCheckAutoUpdate();   
            
            SingletonGameObject<UnityLifetimeHelper>.Instance.OnApplicationWillQuit -= OnApplicationWillQuit;
            SingletonGameObject<UnityLifetimeHelper>.Instance.OnApplicationWillQuit += OnApplicationWillQuit;
        }

        /// <summary>
        /// Resume the download checking when the app gets foreground again
        /// </summary>
        public void ResumeDownloadService()
        {
            StartDownloadCheckAutoUpdate();
        }

        /// <summary>
        /// Stop the download service
        /// </summary>
        public void StopDownloadService()
        {
            if (downloadServiceCancellationTokenSource != null)
            {
                downloadServiceCancellationTokenSource.Cancel();
            }
            if (currentDownloadCancellationTokenSource != null)
            {
                currentDownloadCancellationTokenSource.Cancel();
            }
        }

        private void OnApplicationWillQuit(object sender, EventArgs e)
        {
            Debug.Log("JalviZaDownloadManager OnApplicationWillQuit");
            StopDownloadService();
        }

        /// <summary>
        /// Checks whether the procedureCaseId is in the download queue
        /// </summary>
        /// <param name="procedureCaseId"></param>
        /// <returns></returns>
        public bool InDownloadQueue(int procedureCaseId)
        {
            return procedureCasesToDownload != null && procedureCasesToDownload.Exists(x => x.ID == procedureCaseId);
        }

        /// <summary>
        /// Add a procedure case to download queue
        /// </summary>
        /// <param name="procedureCase"></param>
        /// <returns></returns>
        public async Task DownloadProcedureCase(ProcedureCase procedureCase)
        {
            Debug.Log("DownloadProcedureCase start");
            if (InDownloadQueue(procedureCase.ID))
            {
                return;
            }
            
            // delete the local procedure case first, so we start out with a fresh procedure
            // since we might have failed downloads
            await SingletonObject<JalviZaApplicationManager>.Instance.DeleteProcedureCase(procedureCase.ID);

            ProcedureCase remoteProcedureCase = await SingletonObject<JalviZaApplicationManager>.Instance.GetRemoteProcedureCase(procedureCase.ID);
            if (remoteProcedureCase != null)
            {
                // Start the transaction on the remote backend
                ProcedureCaseDownloadLog procedureCaseDownloadLog = await SingletonObject<JalviZaApplicationManager>.Instance.StartProcedureCaseDownload(procedureCase.ID);
                if (procedureCaseDownloadLog != null)
                {
                    // SAVE THE TOKEN so we can finish the transaction later
                    // before we add the item to the ui
                    remoteProcedureCase.DownloadToken = procedureCaseDownloadLog.Token;
                    await SingletonObject<JalviZaApplicationManager>.Instance.SaveNewProcedureCase(remoteProcedureCase);
            
                    // successfully started the transaction
                    // Finish it later when all video and image downloads from this procedure are complete
                    await AddDownload(remoteProcedureCase);
                }
                else
                {
                    OnProcedureCaseDownloadError?.Invoke( this, new ProcedureCaseDownloadErrorEventArgs(procedureCase, "Error downloading case. Could not start download."));
                }
            }
            else
            {
                OnProcedureCaseDownloadError?.Invoke( this, new ProcedureCaseDownloadErrorEventArgs(procedureCase, "Error downloading case. Could not get case data."));
            }
            Debug.Log("DownloadProcedureCase end");
        }

        /// <summary>
        /// Gets the amount of downloads in the queue
        /// </summary>
        /// <returns></returns>
        public int GetAmountDownloads()
        {
            return procedureCasesToDownload != null ? procedureCasesToDownload.Count : 0;
        }

        /// <summary>
        /// Start automatically checking for new downloads.
        /// </summary>
        public void StartDownloadCheckAutoUpdate()
        {
            Debug.Log("StartDownloadCheckAutoUpdate");
            int delay = 4000;
            
            downloadServiceCancellationTokenSource = new CancellationTokenSource();
            downloadsCheckTask = EllaBex.AwaitHelpers.AwaitHelper.ExecuteRepeating(() => { CheckDownloadQueue(); }, delay, downloadServiceCancellationTokenSource.Token);
        }

        /// <summary>
        /// Check whether a download is running, if not process the download queue.
        /// </summary>
        /// <returns></returns>
        public async Task CheckDownloadQueue()
        {
            if (isDownloading)
            {
                return;
            }
            try
            {
                await ProcessDownloadQueue();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                SetDownloadDone();
            }
        }

        /// <summary>
        /// Process the download queue.
        /// </summary>
        /// <returns></returns>
        public async Task ProcessDownloadQueue()
        {
            foreach (ProcedureCase pc in procedureCasesToDownload)
            {
                if (!pc.DownloadedAll() )
                {
                    await StartNextDownload(pc);
                    return;
                }
            }
        }

        /// <summary>
        /// Initializes the download queue.
        /// Retrieves all the downloads that aren't completed yet.
        /// </summary>
        /// <returns></returns>
        public async Task InitializeDownloads()
        {
            procedureCasesToDownload = await this.procedureCaseDbRepository.GetCasesToDownload();

            Debug.Log("InitializeDownloads, procedureCasesToDownload: " + procedureCasesToDownload.Count);
        }

        /// <summary>
        /// Deletes the current download, for example, when it's taking too long or causing trouble.
        /// </summary>
        /// <param name="procedureCaseId"></param>
        public void DeleteCurrentDownload(int procedureCaseId)
        {
            if (procedureCasesToDownload == null)
            {
                return;
            }
            ProcedureCase download = procedureCasesToDownload.Find(x => x.ID == procedureCaseId);
            if (download != null)
            {
                // if we are currently in the process of downloading this procedure case
                // stop the download first
                if ( currentDownloadProcedureCase != null && currentDownloadProcedureCase.ID == procedureCaseId)
                {
                    currentDownloadCancellationTokenSource.Cancel();
                }
                procedureCasesToDownload.RemoveAll(x => x.ID == procedureCaseId);
                OnProcedureCaseDownloadRemoved?.Invoke( this, new ProcedureCaseDownloadAddedEventArgs(download));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// AddDownload
        /// </summary>
        /// <param name="procedureCase"></param>
        /// <returns></returns>
        private async Task AddDownload(ProcedureCase procedureCase)
        {
            Debug.Log("AddDownload start");
            procedureCase.StartDownload();
            await procedureCaseDbRepository.SaveItem(procedureCase, false);
            if (procedureCasesToDownload == null)
            {
                procedureCasesToDownload = new List<ProcedureCase>();
            }
            procedureCasesToDownload.Add(procedureCase);

            // sort downloads by date
            procedureCasesToDownload.Sort((x, y) => x.DownloadStartDateUTC.CompareTo(y.DownloadStartDateUTC));

            OnProcedureCaseDownloadAdded?.Invoke( this, new ProcedureCaseDownloadAddedEventArgs(procedureCase));
            Debug.Log("AddDownload end");
        }

        /// <summary>
        /// Start the download of the next file to download.
        /// </summary>
        /// <param name="procedureCase"></param>
        /// <returns></returns>
        public async Task StartNextDownload( ProcedureCase procedureCase)
        {
            Debug.Log("StartNextDownload " + procedureCase.ID);
            if ( currentDownloadCancellationTokenSource == null || currentDownloadCancellationTokenSource.IsCancellationRequested)
            {
                currentDownloadCancellationTokenSource = new CancellationTokenSource();
            }
            
            isDownloading = true;
            currentDownloadProcedureCase = procedureCase;
            
            // update the images to download list
            // in case new image references were added
            currentDownloadProcedureCase.CheckImagesToDownload();
            
            if (!procedureCase.IsLogoDownloaded)
            {
                await SingletonObject<JalviZaRestClient>.Instance.DownloadSponsorImage(procedureCase,
                    currentDownloadCancellationTokenSource.Token);

                if (currentDownloadCancellationTokenSource.IsCancellationRequested)
                {
                    SetDownloadDone();
                    return;
                }
                procedureCase.IsLogoDownloaded = procedureCase.HasDownloadedSponsorLogoFile(procedureCase.SponsorLogoFileLocalPath, procedureCase.SponsorLogoFileAbsolutePath, procedureCase.SponsorLogoFileSize);
                await procedureCaseDbRepository.SaveItem(procedureCase, false);
            }
            else
            {
                if (procedureCase.ImagesToDownload != null && procedureCase.ImagesToDownload.Count > 0)
                {
                    // start at the back, because we remove the image from the list during the download
                    // when it has finished download.
                    for (int i = procedureCase.ImagesToDownload.Count - 1; i >= 0; i--)
                    {
                        Image img = procedureCase.ImagesToDownload[i];
                        if (!img.IsDownloaded)
                        {
                            await SingletonObject<JalviZaRestClient>.Instance.DownloadImage(procedureCase, img, currentDownloadCancellationTokenSource.Token);

                            if (currentDownloadCancellationTokenSource.IsCancellationRequested)
                            {
                                SetDownloadDone();
                                return;
                            }

                            img.IsDownloaded = img.HasDownloadedFile();
                            await imageDbRepository.SaveItem(img);
                            if(img.IsDownloaded)
                            {
                                procedureCase.ImagesToDownload.RemoveAt(i);
                            }
                        }
                    }
                }

                ProcedureStepVideo video = procedureCase.GetNextVideoDownload();
                if (video != null)
                {
                    currentDownloadProcedureStepVideo = video;
                    Debug.Log("start download video: " + currentDownloadProcedureStepVideo.ID);
                    // check if the video was started to download
                    // if so, delete it, in case the app crashed before being able to complete the download
                    if (currentDownloadProcedureStepVideo.StartedDownloaded)
                    {
                        Debug.Log("delete incomplete video");
                        try
                        {
                            File.Delete( currentDownloadProcedureStepVideo.VideoFileAbsolutePath);
                        }
                        catch (System.Exception)
                        {
                            Debug.LogError("Could not delete incomplete video at path " + currentDownloadProcedureStepVideo.VideoFileAbsolutePath);
                        }
                    }
                    // Save the procedureStepVideo with the changes
                    currentDownloadProcedureStepVideo.StartedDownloaded = true;
                    currentDownloadProcedureStepVideo.GenerateFilePath(procedureCase);
                    await procedureStepVideoDbRepository.SaveItem(video);

                    await SingletonObject<JalviZaRestClient>.Instance.DownloadVideo(procedureCase, video, currentDownloadCancellationTokenSource.Token);

                    if (currentDownloadCancellationTokenSource.IsCancellationRequested)
                    {
                        SetDownloadDone();
                        return;
                    }

                    await Task.Delay(500);

                    video.IsDownloaded = video.HasDownloadedFile();
                    await procedureStepVideoDbRepository.SaveItem(video);

                    // Check if all the images and videos have been downloaded from this procedure case                    
                    if (procedureCase.DownloadedAll())
                    {
                        Console.WriteLine("procedureCase.DownloadedAll");
                        procedureCase.FinishDownload();
                        await procedureCaseDbRepository.SaveItem(procedureCase, false);

                        await SingletonObject<JalviZaApplicationManager>.Instance.FinishProcedureCaseDownload(procedureCase.ID, procedureCase.DownloadToken);

                        OnProcedureCaseDownloadComplete?.Invoke( this, new ProcedureCaseDownloadCompleteEventArgs(currentDownloadProcedureCase));
                    }
                }                
            }
            SetDownloadDone();
        }

        /// <summary>
        /// This method gets called when a download (image or video) is done, no matter succeeded or failed.
        /// </summary>
        private void SetDownloadDone()
        {
            isDownloading = false;
            currentDownloadProcedureCase = null;
            currentDownloadProcedureStepVideo = null;
        }

        /// <summary>
        /// Handle the download progress.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RestClient_OnFileDownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            if (OnProcedureCaseDownload != null)
            {
                string message = "";
                if (currentDownloadProcedureStepVideo != null)
                {
                    message = string.Format("Downloading video {0}/{1}", (currentDownloadProcedureCase.AmountDownloaded + 1).ToString(), currentDownloadProcedureCase.AmountToDownload.ToString());
                }
                else
                {
                    message = "Downloading images";
                }
                OnProcedureCaseDownload.Invoke( this, new ProcedureCaseDownloadEventArgs(currentDownloadProcedureCase, currentDownloadProcedureStepVideo, message, e.Percentage));
            }
        }

        #endregion

    }

    public class ProcedureCaseDownloadAddedEventArgs : EventArgs
    {
        public ProcedureCase ProcedureCase
        {
            get; 
            private set;
        }

        public ProcedureCaseDownloadAddedEventArgs(ProcedureCase procedureCase)
        {
            this.ProcedureCase = procedureCase;
        }
    }

    public class ProcedureCaseDownloadCompleteEventArgs : EventArgs
    {
        public ProcedureCase ProcedureCase
        {
            get;
            private set;
        }

        public ProcedureCaseDownloadCompleteEventArgs(ProcedureCase procedureCase)
        {
            this.ProcedureCase = procedureCase;
        }
    }

    public class ProcedureCaseDownloadErrorEventArgs : EventArgs
    {
        public ProcedureCase ProcedureCase
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }

        public ProcedureCaseDownloadErrorEventArgs(ProcedureCase procedureCase, string message)
        {
            this.ProcedureCase = procedureCase;
            this.Message = message;
        }
    }

    public class ProcedureCaseDownloadEventArgs : EventArgs
    {
        public ProcedureCase ProcedureCase
        {
            get;
            private set;
        }

        public ProcedureStepVideo ProcedureStepVideo
        {
            get;
            private set;
        }
        public string Message
        {
            get;
            private set;
        }

        public float Percentage
        {
            get;
            private set;
        }

        public ProcedureCaseDownloadEventArgs(ProcedureCase procedureCase, ProcedureStepVideo procedureStepVideo, string message, float progressPercentage)
        {
            this.ProcedureCase = procedureCase;
            this.ProcedureStepVideo = procedureStepVideo;
            this.Message = message;
            this.Percentage = progressPercentage;
        }
    }
}
