/*
 * Carries one log entry as RmqLogger builds it: where it came from, UTC time, level, category,
 * formatted text, the raw state, the exception as both an object and a string, thread id and
 * logical-context values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Core.Logging
{
    public class LogMessage
    {
        public string AppId { get; set; }
        public string Environment { get; set; }
        public string NetCoreEnvironment { get; set; }
        public string MachineName { get; set; }
        public DateTime Timestamp { get; set; }
        public string Level { get; set; }
        public EventId Event { get; set; }
        public string Category { get; set; }
        public string Message { get; set; }
        public object State { get; set; }
        public string ExceptionString { get; set; }
        /// <summary>
        /// RmqLogger may replace this with a message-only exception before retrying, so
        /// ExceptionString is the only field holding the full exception text.
        /// </summary>
        public Exception Exception { get; set; }
        public int ThreadId { get; set; }
        public IReadOnlyDictionary<string, object> Context { get; set; }
    }
}
