using System;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Ixtalor.Cl.Models.StreamDataCollector
{
    /// <summary>
    /// Модель данных для добавления в коллектор
    /// </summary>
    public class BaseStreamDataViewModel
    {
        /// <summary>
        /// Идентификатор потока
        /// </summary>
        [JsonPropertyName("_stream.id")]
        [JsonProperty("_stream.id")]
        public long StreamId { get; set; }

        /// <summary>
        /// WorkGroupId потока
        /// </summary>
        [JsonPropertyName("_stream.workGroupId")]
        [JsonProperty("_stream.workGroupId")]
        public long StreamWorkGroupId { get; set; }

        /// <summary>
        /// Имя потока
        /// </summary>
        [JsonPropertyName("_stream.name")]
        [JsonProperty("_stream.name")]
        public string StreamName { get; set; }

        /// <summary>
        /// Пользовательское пространство данных
        /// </summary>
        [JsonPropertyName("_userspaceId")]
        [JsonProperty("_userspaceId")]
        public long UserspaceId { get; set; }

        /// <summary>
        /// Логический объект
        /// </summary>
        [JsonPropertyName("_rawId")]
        [JsonProperty("_rawId")]
        public Guid RawId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Время обработки
        /// </summary>
        [JsonPropertyName("_aggregatedAt")]
        [JsonProperty("_aggregatedAt")]
        public DateTimeOffset AggregatedAt { get; set; } = DateTimeOffset.Now;
    }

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
            // Only Source is set here; Labels and SourceType stay null and the base defaults
            // apply, so each instance gets a fresh RawId and AggregatedAt taken from the local
            // clock with its offset at construction time. Each property carries both attribute
            // sets so Newtonsoft.Json and System.Text.Json write the same dotted field names, such
            // as "_stream.id", as flat keys rather than a nested object.
            Source = value;
        }
    }

    /// <summary>
    /// Заголовки json,nd-json, xml, plain
    /// </summary>
    public class StreamMediaTypes
    {
        /// <summary>
        /// JSON
        /// </summary>
        public const string Json = "application/json";
        /// <summary>
        /// ND-JSON
        /// </summary>
        public const string NdJson = "application/x-ndjson";
        /// <summary>
        /// XML
        /// </summary>
        public const string Xml = "text/xml";
        /// <summary>
        /// plain
        /// </summary>
        public const string PlainText = "text/plain";
        /// <summary>
        /// grpc
        /// </summary>
        public const string Grpc = "application/grpc";
    }
}
