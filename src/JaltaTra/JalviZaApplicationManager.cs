/*
 * Acts as the app-wide hub tying local storage, REST calls and login state together, reached
 * through its singleton instance. Initialize must run first: it loads and applies display
 * settings, sets the secure-prefs password, creates the SQLite tables and builds the repositories
 * that every local query and InitializeDownloadManager rely on. Local methods read and write
 * through those repositories, while remote methods call the REST repositories and pass each
 * returned DTO through CheckAuthError and CheckClientVersion before returning its payload. Account
 * persistence goes through SecurePlayerPrefs under one key, and DeleteAllData undoes database,
 * settings, account and downloaded files together.
 */
using TeldeVik.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;

using EllaBex.Auth;
using EllaBex.Helpers;
using EllaBex.SecureStorage;
using EllaBex.Auth.BusinessLayer;
using EllaBex.Storage;

using JaltaTra.BusinessLayer.Models;
using JaltaTra.DataAccessLayer;
using JaltaTra.DataLayer;
using JaltaTra.DataAccessLayer.DTO;
using TeldeVik.MvcGui;
using System.IO;

namespace JaltaTra
{
    /// <summary>
    /// Protected constructor, so the instance is obtained through SingletonObject rather than
    /// created directly.
    /// </summary>
    public class JalviZaApplicationManager : SingletonObject<JalviZaApplicationManager>
    {
        private Task refreshTokenTask;

        /// <summary>
        /// Set only at the end of a successful Initialize; an exception part-way leaves it false,
        /// so a later call runs all steps again.
        /// </summary>
        private bool initialized = false;

        private JalviZaDatabase database;

        /// <summary>
        /// Holds the signed-in account in memory; SetAccount assigns it, and UpdateUserInfo needs
        /// it set, or it throws NullReferenceException.
        /// </summary>
        public JalviZaAuthAccount authAccount { get; private set; }

        public bool ShowOnlineData { get; set; }

        public JalviZaDownloadManager DownloadManager { get; private set; }

        public AppSettings appSettings { get; set; }

        #region local repositories

        private SpecialtyDbRepository specialtyDbRepository;

        private ProcedureDbRepository procedureDbRepository;

        private ProcedureCaseDbRepository procedureCaseDbRepository;

        private ImageDbRepository imageDbRepository;

        private ProcedureStepVideoDbRepository procedureStepVideoDbRepository;

        #endregion

        protected JalviZaApplicationManager()
        {

        }

        /// <summary>
        /// Later calls return at once. The steps run in order: settings must exist before
        /// ApplySettings reads them, and the repositories need the database whose tables are
        /// created just before them.
        /// </summary>
        public async Task Initialize()
        {
            if(initialized)
            {
                return;
            }

            LoadSettings();
            ApplySettings();

            SecurePlayerPrefs.DebugMode = false;
            // The encryption password comes from the device identifier and has to be set before
            // any SecurePlayerPrefs read or write, such as FindExistingAccount or SaveAuthAccount.
            SecurePlayerPrefs.AESPassword = SystemInfo.deviceUniqueIdentifier;

            //database
            database = new JalviZaDatabase(JalviZaConstants.DbFileName);
            await database.CreateTables();

            //repositories
            specialtyDbRepository = new SpecialtyDbRepository(database);
            procedureDbRepository = new ProcedureDbRepository(database);
            procedureCaseDbRepository = new ProcedureCaseDbRepository(database);
            imageDbRepository = new ImageDbRepository(database);
            procedureStepVideoDbRepository = new ProcedureStepVideoDbRepository(database);

            // Every later REST request carries the client version header, which the server answer
            // in CheckClientVersion is based on.
            SingletonObject<JalviZaRestClient>.Instance.AddDefaultRequestHeader(JalviZaConstants.RestClientVersionHeaderKey, JalviZaConstants.ClientVersion);
            initialized = true;
        }

        /// <summary>
        /// Uses the case, image and video repositories built in Initialize; calling this first
        /// passes null repositories to the download manager.
        /// </summary>
        public async Task InitializeDownloadManager()
        {
            DownloadManager = new JalviZaDownloadManager(procedureCaseDbRepository, imageDbRepository, procedureStepVideoDbRepository);

            await DownloadManager.StartDownloadService();
        }

        #region settings

        /// <summary>
        /// When no settings file can be loaded, defaults are built: windowed mode and the lowest
        /// resolution ResolutionManager returns for the 1280-pixel minimum width. They are saved at
        /// once, so the next start takes the loaded branch.
        /// </summary>
        public void LoadSettings()
        {
            Debug.Log("JalviZaApplicationManager: LoadSettings");
            appSettings = PGFileStorage.LoadJson<AppSettings>(JalviZaConstants.AppSettingsFileName, Application.persistentDataPath);
            if (appSettings == null)
            {
                appSettings = new AppSettings();

                Resolution selectedResolution = ResolutionManager.GetLowestResolution(JalviZaConstants.MinHorizontalResolution);
                Debug.Log("LoadSettings 3");

                appSettings.Fullscreen = false;
                appSettings.SetResolution(selectedResolution.width, selectedResolution.height);
                Debug.Log("LoadSettings 4");

                SaveSettings();

                Debug.Log("JalviZaApplicationManager: Created new appsettings");
            }
            else
            {
                Debug.Log("JalviZaApplicationManager: Loaded existing appsettings");
            }
        }

        public void SaveSettings()
        {
            PGFileStorage.SaveJson(appSettings, JalviZaConstants.AppSettingsFileName, Application.persistentDataPath);
        }

        /// <summary>
        /// Deletes by file name plus ".json", while loading and saving pass the name without an
        /// extension to PGFileStorage.
        /// </summary>
        public void RemoveSettings()
        {
            string filePath = JalviZaConstants.AppSettingsFileName + ".json";
            PGFileStorage.DeleteFile(filePath, Application.persistentDataPath);
        }

        /// <summary>
        /// Reads appSettings without a null check, so LoadSettings has to have run first.
        /// </summary>
        public void ApplySettings()
        {
            ResolutionManager.SetResolution(appSettings.ResolutionWidth, appSettings.ResolutionHeight, appSettings.Fullscreen);
        }

        #endregion

        #region authentication

        /// <summary>
        /// Sets the account in memory and hands its access token to the shared REST client; nothing
        /// is persisted here, which is SaveAuthAccount's job.
        /// </summary>
        public void SetAccount(JalviZaAuthAccount account)
        {
            authAccount = account;

            //pass token to rest client
            string token = account.AccessToken;
            SingletonObject<JalviZaRestClient>.Instance.SetAccessToken(token);
        }

        /// <summary>
        /// Serializes the account under AccountKey and saves at once, so it stays stored for a
        /// later FindExistingAccount.
        /// </summary>
        public void SaveAuthAccount(AuthAccount account)
        {
            SecurePlayerPrefs.SetObject(JalviZaConstants.AccountKey, account);
            SecurePlayerPrefs.Save();
        }

        /// <summary>
        /// Also used by CheckAuthError, so a server auth error drops the stored account and the
        /// next start finds none.
        /// </summary>
        public void DeleteAuthAccount()
        {
            Debug.Log("delete account");

            SecurePlayerPrefs.DeletePlayerPrefs(JalviZaConstants.AccountKey);
            SecurePlayerPrefs.Save();
        }

        public JalviZaAuthAccount FindExistingAccount()
        {
            JalviZaAuthAccount existingAccount = SecurePlayerPrefs.GetObject<JalviZaAuthAccount>(JalviZaConstants.AccountKey);

            return existingAccount;
        }

        #endregion

        #region local user methods

        /// <summary>
        /// Copies the server's name and email into the stored account so these details are
        /// available when offline.
        /// </summary>
        public void UpdateUserInfo(User user)
        {
            //save for offline login
            authAccount.Username = user.Name;
            authAccount.UserEmail = user.Email;
            SaveAuthAccount(authAccount);
        }

        #endregion

        #region rest methods

        /// <summary>
        /// Returns null when the repository gives no DTO; unlike the other remote calls, this
        /// result does not pass through the auth or version checks.
        /// </summary>
        public async Task<User> GetCurrentUser()
        {
            UserRepository userRepository = new UserRepository();

            UserDTO userResult = await userRepository.GetCurrentUser();

            if (userResult != null)
            {
                return userResult.Data;
            }

            return null;
        }

        /// <summary>
        /// The keyword is lower-cased before the empty test and compared against lower-cased names,
        /// so "Knee" matches a procedure named "Total Knee Replacement". An empty keyword returns
        /// every procedure.
        /// </summary>
        public async Task<List<Procedure>> GetLocalProcedures(string keyword = "")
        {
            //case insensitive filter
            keyword = keyword.ToLower();

            if (String.IsNullOrEmpty(keyword))
            {
                return await procedureDbRepository.GetItems();
            }
            else
            {
                return await procedureDbRepository.GetItems(x => x.Name.ToLower().Contains(keyword));
            }
        }

        /// <summary>
        /// Overload that filters by specialty instead of by name.
        /// </summary>
        public async Task<List<Procedure>> GetLocalProcedures (int specialtyId)
        {
            var procedures = await procedureDbRepository.GetItems(x => x.SpecialtyID == specialtyId);

            return procedures;
        }

        public async Task<int> DeleteProcedure(int id)
        {
            int result = await procedureDbRepository.DeleteItem(id);
            return result;
        }

        public async Task<int> SaveProcedure(Procedure procedure)
        {
            int saveResult = await procedureDbRepository.SaveItem(procedure);
            return saveResult;
        }

        /// <summary>
        /// Null when the request gave no DTO. Otherwise both checks run and Data is returned even
        /// if one of them has just shown a popup.
        /// </summary>
        public async Task<List<Procedure>> GetRemoteProcedures(int specialtyId, string keyword = "")
        {
            ProceduresDTO proceduresResult = await SingletonObject<ProcedureRepository>.Instance.GetProcedures(specialtyId, keyword);

            if (proceduresResult != null)
            {
                // check for authentication error or client version error
                CheckAuthError(proceduresResult);
                CheckClientVersion(proceduresResult);
                return proceduresResult.Data;
            }

            return null;
        }

        /// <summary>
        /// Same case-insensitive filter as GetLocalProcedures, limited to one procedure. Any
        /// exception is logged and null is returned, so callers must handle null as well as an
        /// empty list.
        /// </summary>
        public async Task<List<ProcedureCase>> GetLocalProcedureCases(int procedureId, string keyword = "")
        {
            try
            {
                keyword = keyword.ToLower();

                if (String.IsNullOrEmpty(keyword))
                {
                    return await procedureCaseDbRepository.GetItems(x => x.ProcedureID == procedureId);
                }
                else
                {
                    return await procedureCaseDbRepository.GetItems(x => x.ProcedureID == procedureId && x.Name.ToLower().Contains(keyword));
                }
            }
            catch(Exception e)
            {
                Debug.Log(e.Message);
            }

            return null;
        }

        public async Task<int> GetAmountLocalProcedureCases(int procedureId)
        {
            int procedureCaseCount = await procedureCaseDbRepository.GetItemsCount(x => x.ProcedureID == procedureId);
            return procedureCaseCount;
        }

        /// <summary>
        /// LoadRelations fills in the case's related records after the plain row fetch; the result
        /// is passed on without a null check on the fetched case.
        /// </summary>
        public async Task<ProcedureCase> GetLocalProcedureCase(int id)
        {
            ProcedureCase procedureCase = await procedureCaseDbRepository.GetItem(id);

            await procedureCaseDbRepository.LoadRelations(procedureCase);

            return procedureCase;
        }

        /// <summary>
        /// Writes the parent procedure and its specialty with insert-or-replace before the case
        /// row, so repeated downloads overwrite those rows instead of adding them twice. Both
        /// parent results are discarded, and only the case save result is returned.
        /// </summary>
        public async Task<int> SaveNewProcedureCase(ProcedureCase procedureCase)
        {
            //save procedure
            var procedure = procedureCase.Procedure;
            int procedureResult = await procedureDbRepository.InsertReplaceItem(procedure);

            //save specialty
            var specialty = procedureCase.Procedure.Specialty;
            int specialtyResult = await specialtyDbRepository.InsertReplaceItem(specialty);

            int result = await procedureCaseDbRepository.SaveItem(procedureCase, true);

            return result;
        }

        /// <summary>
        /// Unknown ids do nothing. The cached files go first, then the case row; if no case rows
        /// remain for that procedure, the procedure row is deleted by id.
        /// </summary>
        public async Task DeleteProcedureCase(int id)
        {
            var procedureCase = await procedureCaseDbRepository.GetItem(id);
            if(procedureCase != null)
            {
                //remove cached files
                int procedureId = procedureCase.ProcedureID;
                procedureCase.DeleteFiles();

                //remove database records
                int result = await procedureCaseDbRepository.DeleteItem(id);

                //if there are no cases left for this procedure, also delete procedure + specialty
                if (await GetAmountLocalProcedureCases(procedureId) <= 0)
                {
                    await DeleteProcedure(procedureId);
                }
            }
        }

        /// <summary>
        /// Follows the same null, auth check, version check and return sequence as
        /// GetRemoteProcedures.
        /// </summary>
        public async Task<List<ProcedureCase>> GetRemoteProcedureCases(int procedureId, string keyword = "")
        {
            ProcedureCasesDTO procedureCasesResult = await SingletonObject<ProcedureCaseRepository>.Instance.GetProcedureCases(procedureId, keyword);

            if (procedureCasesResult != null)
            {
                // check for authentication error or client version error
                CheckAuthError(procedureCasesResult);
                CheckClientVersion(procedureCasesResult);
                return procedureCasesResult.Data;
            }

            return null;
        }

        /// <summary>
        /// same as above ^
        /// </summary>
        /// <param name="procedureCaseId"></param>
        /// <returns></returns>
        public async Task<ProcedureCase> GetRemoteProcedureCase(int procedureCaseId)
        {
            ProcedureCaseDTO procedureCaseResult = await SingletonObject<ProcedureCaseRepository>.Instance.GetProcedureCase(procedureCaseId);

            if (procedureCaseResult != null)
            {
                // check for authentication error or client version error
                CheckAuthError(procedureCaseResult);
                CheckClientVersion(procedureCaseResult);
                // Returns the ProcedureCase property rather than Data, unlike the list calls.
                return procedureCaseResult.ProcedureCase;
            }

            return null;
        }

        /// <summary>
        /// Start log, use stopwatch to determined download duration
        /// </summary>
        /// <param name="procedureCaseId"></param>
        /// <returns></returns>
        public async Task<ProcedureCaseDownloadLog> StartProcedureCaseDownload(int procedureCaseId)
        {
           ProcedureCaseDownloadLogDTO startResult = await SingletonObject<ProcedureCaseRepository>.Instance.StartProcedureCaseDownload(procedureCaseId);

            if (startResult != null)
            {
                // check for authentication error or client version error
                CheckAuthError(startResult);
                CheckClientVersion(startResult);
                return startResult.ProcedureCaseDownloadLog;
            }

            return null;
        }

        /// <summary>
        /// End log, send total bytes read for this procedurecase, total amount of images and videos and total duration
        /// </summary>
        /// <param name="procedureCaseId"></param>
        /// <returns></returns>
        public async Task<ProcedureCaseDownloadLog> FinishProcedureCaseDownload(int procedureCaseId, string token)
        {
            // The token argument is passed through unchanged to the repository call.
            ProcedureCaseDownloadLogDTO finishResult = await SingletonObject<ProcedureCaseRepository>.Instance.FinishProcedureCaseDownload(procedureCaseId, token);
            
            if (finishResult != null)
            {
                // check for authentication error or client version error
                CheckAuthError(finishResult);
                CheckClientVersion(finishResult);
                return finishResult.ProcedureCaseDownloadLog;
            }

            return null;
        }

        /// <summary>
        /// On a server error it shows a warning with the DTO's error message, hides the main menu,
        /// deletes the stored account and shows the login view, forcing a fresh login. Null DTOs
        /// and successful DTOs are ignored.
        /// </summary>
        public void CheckAuthError(BaseDTO dto)
        {
            if(dto == null)
            {
                return;
            }

            if (dto.IsError == true)
            {
                Debug.LogError(dto.ClientVersionMessage);

                var authErrorPopup = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                authErrorPopup.SetTitle("Warning");
                authErrorPopup.SetMessage(String.Format(dto.ErrorMessage));
                authErrorPopup.AddCancelButton("OK");
                authErrorPopup.Show();

                SingletonGameObject<FsUIViewManager>.Instance.GetViewController(JalviZaConstants.MainMenuViewController).Hide();
                DeleteAuthAccount();
                SingletonGameObject<FsUIViewManager>.Instance.GetViewController(JalviZaConstants.LoginViewController).Show();
            }
        }

        /// <summary>
        /// Asks the server for a version check directly instead of checking a result from another
        /// call; a null result is ignored by the overload.
        /// </summary>
        public async Task CheckClientVersion()
        {
            VersionRepository versionRepository = new VersionRepository();
            VersionDTO versionResult = await versionRepository.GetVersionCheck();
            CheckClientVersion(versionResult);
        }

        public void CheckClientVersion(BaseDTO dto)
        {
            if (dto == null)
            {
                return;
            }

            // Only checked when the response is not an error, so one DTO never raises both this
            // popup and the auth popup. The popup only informs the user: nothing is stopped and no
            // data is removed.
            if (dto.IsError == false && dto.ClientVersionValid == false)
            {
                Debug.LogError(dto.ClientVersionMessage);

                var authErrorPopup = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup(true);
                authErrorPopup.SetTitle("Incompatible version");
                authErrorPopup.SetMessage(String.Format(dto.ClientVersionMessage + " Your app version is {0}", JalviZaConstants.ClientVersion));
                authErrorPopup.AddCancelButton("OK");
                authErrorPopup.Show();
            }
        }

        #endregion

        /// <summary>
        /// This method completely wipes out all the data for this user and clears the app to its initial state
        /// </summary>
        /// <returns></returns>
        public async Task DeleteAllData()
        {
            // The outer catch only logs, so a failure in DropTables skips the removal of settings,
            // account and files.
            try
            {
                //get current datafolder
                String datapath = JalviZaDownloadHelper.GetDataRootFolder();

                //remove database
                await database.DropTables();

                //remove settings
                RemoveSettings();

                //remove auth settings
                DeleteAuthAccount();

                //remove files
                try
                {
                    // Deletes recursively; a failure here is logged on its own so "DeleteAllData
                    // complete" is still logged.
                    System.IO.Directory.Delete(datapath, true);
                }
                catch (Exception e)
                {
                    Debug.LogError("DeleteAllData error: " + e.Message);
                }

                Debug.Log("DeleteAllData complete");
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
    }
}
