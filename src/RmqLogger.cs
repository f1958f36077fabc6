/*
 * An ILogger that turns each enabled log call into a LogMessage and publishes it synchronously
 * through a publisher shared with other loggers. The entry-assembly name and host name are read
 * once, into static fields. If publishing throws a JSON serialization error, the exception is
 * reduced to its message and the write is retried once. Any other failure, or a retry that fails,
 * is written to standard error and does not reach the caller.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using Core.Extensions;
using Core.Logging.LoggerContext;
using Core.RabbitMqTransport;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Core.Logging
{
    public class RmqLogger : ILogger
    {
        private readonly LogLevel _enabledLogLevel;
        private readonly string _categoryName;
        private readonly IBusPublisher<LogMessage> _publisher;
        private readonly IHostEnvironment _hostingEnvironment;

        private static readonly string AppId = Assembly.GetEntryAssembly().GetName().Name;
        private static readonly string MachineName = Dns.GetHostName();

        public RmqLogger(
            LogLevel enabledLogLevel,
            string categoryName,
            IBusPublisher<LogMessage> publisher,
            IHostEnvironment hostingEnvironment)
        {
            _enabledLogLevel = enabledLogLevel;
            _categoryName = categoryName;
            _publisher = publisher;
            _hostingEnvironment = hostingEnvironment;
        }
        
        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception exception,
            Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            // The raw host environment name goes into NetCoreEnvironment, and its
            // ToConventionalName form goes into Environment.
            var logMessage =
                new LogMessage
                {
                    AppId = AppId,
                    NetCoreEnvironment = _hostingEnvironment.EnvironmentName,
                    Environment = _hostingEnvironment.EnvironmentName.ToConventionalName(),
                    MachineName = MachineName,
                    Timestamp = DateTime.UtcNow,
                    Level = logLevel.ToString(),
                    Event = eventId,
                    Category = _categoryName,
                    Message = formatter(state, exception),
                    ExceptionString = exception?.ToString(),
                    Exception = exception,
                    State = state,
                    ThreadId = Thread.CurrentThread.ManagedThreadId,
                    Context = LoggerLogicalContext.GetAll()
                };

            try
            {
                WriteLog(logMessage);
            }
            catch (JsonSerializationException)
            {
                if (logMessage.Exception != null)
                {
                    // The new Exception keeps only the original message, so no other members of
                    // the exception object are published; ExceptionString, set earlier, still
                    // holds the full text.
                    logMessage.Exception =
                        new Exception($"<truncated exception> {logMessage.Exception.Message}");
                }
                
                // Retry log write with the truncated exception
                try
                {
                    WriteLog(logMessage);
                }
                catch (Exception innerEx)
                {
                    WriteConsoleSos(innerEx, logMessage);
                }
            }
            catch (Exception e)
            {
                WriteConsoleSos(e, logMessage);
            }
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // LogLevel rises from Trace to Critical, with None above them. For example, with
            // Information configured, Warning passes and Debug is dropped; None itself is always
            // rejected.
            return _enabledLogLevel <= logLevel && logLevel != LogLevel.None;
        }

        /// <summary>
        /// Scopes are not tracked, so callers get null from BeginScope.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => null;

        private void WriteLog(LogMessage message)
        {
            // Blocks until the asynchronous publish finishes, so its exceptions reach the catch
            // blocks in Log.
            _publisher.Publish(message).GetAwaiter().GetResult();
        }

        private void WriteConsoleSos(Exception e, LogMessage originalMessage)
        {
            // Writes straight to stderr rather than through logging, so a failing publisher is not
            // called again.
            Console.Error.WriteLine(
                $"! {nameof(RmqLogger)}: failed to log message from `{_categoryName}` because of {e.GetType().FullName}: {e.Message}\n" +
                $"{e.StackTrace}\n" +
                $"Original message: {originalMessage.Message}\n");
        }
    }
}
