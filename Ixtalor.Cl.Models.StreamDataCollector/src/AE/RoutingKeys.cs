/*
 * Defines the constant string used as the inbound stream data aggregate routing key.
 */
namespace Ixtalor.Cl.Models.StreamDataCollector.AE
{
    public class RoutingKeys
    {
        public static class Inbound
        {
            public const string StreamDataCollectorAggregate = "cl.stream-data-event.aggregate";
        }
    }
}
