/*
 * Response carrying the link a video file is downloaded from, read from the "downloadlink" JSON
 * key.
 */
using Newtonsoft.Json;

namespace JaltaTra.DataAccessLayer.DTO
{
    public class ProcedureCaseDownloadLinkDTO : BaseDTO
    {
        // "downloadlink": "{DOWNLOAD_LINK}"

        [JsonProperty("downloadlink")]
        public string Downloadlink { get; set; }
    }
}
