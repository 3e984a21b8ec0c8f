/*
 * Holds one download log record as read from JSON. The four timestamps are kept as the raw strings
 * from the JSON, so any date parsing is up to the code that reads them.
 */
using System;
using Newtonsoft.Json;

namespace JaltaTra.BusinessLayer.Models
{
    public class ProcedureCaseDownloadLog
    {
        #region Attributes Getter/Setters
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("token")]
        public String Token { get; set; }

        [JsonProperty("procedure_case_download_id")]
        public Int32 ProcedureCaseDownloadId { get; set; }

        [JsonProperty("download_ip_address")]
        public String DownloadIpAddress { get; set; }

        [JsonProperty("started_at")]
        public String StartedAt { get; set; }

        [JsonProperty("finished_at")]
        public String FinishedAt { get; set; }

        [JsonProperty("updated_at")]
        public String UpdatedAt { get; set; }

        [JsonProperty("created_at")]
        public String CreatedAt { get; set; }
        #endregion
    }
}
