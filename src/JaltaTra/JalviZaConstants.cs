/*
 * Holds fixed configuration shared across the app: server addresses and REST path templates,
 * client identity and version, storage keys and file names, thresholds, UI colours and
 * view-controller names. The REST paths are built from an API root read once from an environment
 * variable, with a built-in fallback when it is unset.
 */
using System;
using TeldeVik.Helpers;


namespace JaltaTra
{
    public class JalviZaConstants
    {
        public static readonly string ServiceId = "jalviza";
        public static readonly int ClientId = 2;
        public static readonly string ClientSecret = "YOUR_CLIENT_SECRET";
        public static readonly int RefreshMinutes = 60;

        // The server root comes from JALVIZA_API_ROOT, e.g. "http://127.0.0.1:5080/"
        static readonly string ApiRoot = (Environment.GetEnvironmentVariable("JALVIZA_API_ROOT") ?? "https://api.library-server.example").TrimEnd('/') + "/";

        public static readonly string RestOAuthTokenPath = ApiRoot + "oauth/token";
        public static readonly string RestApiRoot = ApiRoot + "api/";
        /// <summary>
        /// new Uri throws for a root that is not an absolute URI, and because this runs in a static
        /// initializer the first use of this class would then fail with
        /// TypeInitializationException.
        /// </summary>
        public static readonly string RestApiHost = new Uri(ApiRoot).Host;

        /// <summary>
        /// Header name that Initialize sends with ClientVersion on every REST request.
        /// </summary>
        public static readonly string RestClientVersionHeaderKey = "clientversion";
        public static readonly string RestVersionPath = "version/check";
        public static readonly string RestUserPath = "user";
        public static readonly string RestSpecialtiesPath = "specialties";
        public static readonly string RestProceduresPath = "procedures";
        public static readonly string RestProcedureCasesPath = "procedurecases";
        /// <summary>
        /// Templates with {n} placeholders that callers fill with String.Format before appending
        /// them to RestApiRoot.
        /// </summary>
        public static readonly string RestProcedureCaseStartDownloadPath = "procedurecasedownload/{0}/startdownload";
        public static readonly string RestProcedureCaseFinishDownloadPath = "procedurecasedownload/{0}/finishdownload/{1}";
        public static readonly string RestProcedureCaseGetDownloadLinkPath = "procedurecasedownload/{0}/videos/{1}/{2}/downloadlink/{3}";
        public static readonly string RestProcedureStepVideoPath = "proceduresteps/{0}/videos/{1}/{2}";
        public static readonly string RestProcedureCaseSponsorLogoImagePath = "procedurecases/sponsorlogo/{0}";
        public static readonly string RestImagePath = "image/{0}";

        /// <summary>
        /// Sent to the server in the version header and shown in the incompatible-version popup.
        /// </summary>
        public static readonly string ClientVersion = "1.0.3";

        public static readonly string AccountKey = "jalviza-deo-account";
        public static readonly string AppSettingsFileName = "jalviza-deo-settings";

        public static readonly string DbFileName = "jalviza-deo-app.db";

        public static readonly string DownloadMap = "download/";

        public static readonly int MinHorizontalResolution = 1280;
        public static readonly int MinVerticalResolution = 700;

        /// <summary>
        /// 5 × 1024³ = 5,368,709,120 bytes. The L suffixes keep the product in 64-bit arithmetic,
        /// since it is larger than int can hold.
        /// </summary>
        public static readonly long MinFreeSpaceDataRelocation = 5L * 1024L * 1024L * 1024L; //5GB

        public static readonly string difficulty1Color = "#26C33B";
        public static readonly string difficulty2Color = "#FCB036";
        public static readonly string difficulty3Color = "#EB383A";

        /// <summary>
        /// Names passed to FsUIViewManager.GetViewController, so they must match the registered
        /// view controllers.
        /// </summary>
        public static readonly string LoginViewController = "LoginViewController";
        public static readonly string MainMenuViewController = "MainMenuViewController";
        public static readonly string ProcedureTableViewController = "ProceduresViewController";
        public static readonly string ProcedureCaseTableViewController = "ProcedureCaseTableViewController";
        public static readonly string SelectDataDiskViewController = "SelectDataDiskViewController";

        public static readonly int VideoScrubTimeMs = 500;
        public static readonly int VideoUpdateTimeMs = 250;

        public static readonly bool ProcedureCaseFileCheckEnabled = true;
        public static readonly bool DownloadServiceEnabled = true;
    }
}
