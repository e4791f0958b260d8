/*
 * Adds a Serilog sink-configuration extension, so a logger can route its events through IikoSink
 * into the plugin host's log.
 */
using System;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Plugin.Extension.LogEventSinks;


namespace Plugin.Extension
{
    public static class LoggerSinkConfigurationExtensions
    {
        public static LoggerConfiguration IikoSink(
            this LoggerSinkConfiguration loggerConfiguration,
            IFormatProvider formatProvider = null)
        {
            // The format provider, null unless given, goes to IikoSink, which uses it to render
            // each message.
            return loggerConfiguration.Sink(new IikoSink(formatProvider));
        }
    }
}
