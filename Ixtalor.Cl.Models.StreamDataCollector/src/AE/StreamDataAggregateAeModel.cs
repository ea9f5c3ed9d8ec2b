/*
 * Flat message carrying one stream's identifiers, userspace, source type and body as plain
 * properties.
 */
namespace Ixtalor.Cl.Models.StreamDataCollector.AE
{
    public class StreamDataAggregateAeModel
    {
        public long StreamId { get; set; }

        public string StreamKey { get; set; }

        public long UserspaceId { get; set; }

        public string SourceType { get; set; }

        public string Body { get; set; }
    }
}
