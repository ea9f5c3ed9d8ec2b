using System;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Ixtalor.Cl.Models.StreamDataCollector.v2
{
    /// <summary>
    /// Модель данных для добавления в коллектор
    /// </summary>
    public class BaseStreamDataViewModel
    {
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

        /// <summary>
        /// Данные потока
        /// </summary>
        [JsonPropertyName("_stream")]
        [JsonProperty("_stream")]
        public BaseStreamViewModel Stream { get; set; } = new BaseStreamViewModel();
    }
}
