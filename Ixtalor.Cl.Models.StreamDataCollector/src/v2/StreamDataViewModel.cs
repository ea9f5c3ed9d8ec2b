using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Ixtalor.Cl.Models.StreamDataCollector.v2
{
    /// <summary>
    /// Модель данных с обязательным телом
    /// </summary>
    /// <typeparam name="T">Исходные данные</typeparam>
    public class StreamDataViewModel<T> : BaseStreamDataViewModel
    {
        /// <summary>
        /// Исходные данные
        /// </summary>
        [JsonPropertyName("source")]
        [JsonProperty("source")]
        public T Source { get; set; }

        /// <summary>
        /// Ярлыки события
        /// </summary>
        [JsonPropertyName("_labels")]
        [JsonProperty("_labels")]
        public object Labels { get; set; }

        /// <summary>
        /// Тип необработанных данных
        /// </summary>
        /// <example>xml, nd-json, csv, json, plain, grpc</example>
        [JsonPropertyName("_sourceType")]
        [JsonProperty("_sourceType")]
        public string SourceType { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public StreamDataViewModel(T value)
        {
            // Same as v1 except that stream fields are nested under "_stream" as id, name and
            // workGroupId, so v1 and v2 payloads for one record differ in shape and are not
            // interchangeable.
            Source = value;
        }
    }
}
