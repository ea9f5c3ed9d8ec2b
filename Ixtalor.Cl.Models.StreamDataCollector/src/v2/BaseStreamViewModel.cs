using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Ixtalor.Cl.Models.StreamDataCollector.v2
{
    /// <summary>
    /// Данные потока
    /// </summary>
    public class BaseStreamViewModel
    {
        /// <summary>
        /// Идентификатор потока
        /// </summary>
        [JsonPropertyName("id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Имя потока
        /// </summary>
        [JsonPropertyName("name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// WorkGroupId потока
        /// </summary>
        [JsonPropertyName("workGroupId")]
        [JsonProperty("workGroupId")]
        public long WorkGroupId { get; set; }
    }
}
