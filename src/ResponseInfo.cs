/*
 * Holds a response latency in milliseconds.
 */
namespace Core.Logging
{
    public class ResponseInfo
    {
        public long LatencyMs { get; set; }
    }
}
