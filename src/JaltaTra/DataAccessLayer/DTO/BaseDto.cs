/*
 * Status fields that the server response DTOs inherit: whether the client version is accepted,
 * with a message, and an error flag with its message.
 */
using Newtonsoft.Json;

namespace JaltaTra.DataAccessLayer.DTO
{
    public class BaseDTO
    {
        [JsonProperty("clientVersionValid")]
        public bool ClientVersionValid { get; set; }

        [JsonProperty("clientVersionMessage")]
        public string ClientVersionMessage { get; set; }

        [JsonProperty("isError")]
        public bool IsError { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
