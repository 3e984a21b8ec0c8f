/*
 * Adds the page metadata of a paginated JSON response to the shared status fields. This covers the
 * first, previous, next and last page URLs, the item range from/to, the total count, the last page
 * number and the page size. The page's items are deserialized into T.
 */
using Newtonsoft.Json;

namespace JaltaTra.DataAccessLayer.DTO
{
    public class LaravelPaginatedBaseDTO<T> : BaseDTO
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("first_page_url")]
        public string FirstPageUrl { get; set; }

        [JsonProperty("prev_page_url")]
        public string PrevPageUrl { get; set; }

        [JsonProperty("next_page_url")]
        public string NextPageUrl { get; set; }

        [JsonProperty("last_page_url")]
        public string LastPageUrl { get; set; }

        [JsonProperty("from")]
        public int From { get; set; }

        [JsonProperty("to")]
        public int To { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("last_page")]
        public int LastPage { get; set; }

        [JsonProperty("per_page")]
        public int PerPage { get; set; }

        /// <summary>
        /// Derived DTOs use a List of models for T, so the items of one page land here.
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
