using Resto.Front.Api;
using Serilog.Core;
using Serilog.Events;
using static Serilog.Events.LogEventLevel;
using System;

namespace Plugin.Extension.LogEventSinks
{
    public class IikoSink : ILogEventSink
    {
        private readonly IFormatProvider _formatProvider;

        public IikoSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        /// <summary>
        /// Error and Fatal are logged as Error with their exception, Information stays Info, and
        /// every other level, including Debug and Verbose, is logged as Warn.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage(_formatProvider);
            // The exception is passed on only for Error and Fatal; at other levels it is dropped.
            if (logEvent.Level >= Error && logEvent.Exception != null)
            {
                PluginContext.Log.Error(message, logEvent.Exception);
            }
            else if (logEvent.Level >= Error)
            {
                PluginContext.Log.Error(message);
            }
            else if (logEvent.Level == Information)
            {
                PluginContext.Log.Info(message);
            }
            else
            {
                PluginContext.Log.Warn(message);
            }
        }
    }
}
