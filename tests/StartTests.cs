/*
 * Checks what the plug-in's start leaves behind: a blob cache, a guest client and a POS
 * configuration in its context, and one start line in the host log. It also checks that Serilog
 * events are routed into the host log with matching levels.
 */
using System;
using System.Linq;
using Akavache;
using Clients.IikoCard.Pos;
using Plugin.Extension;
using Serilog;
using Xunit;

namespace Plugin.BeInTouch.App.Tests
{
    public class StartTests : PluginTest
    {
        [Fact]
        public void StartFillsContextAndLogsItsLine()
        {
            Assert.IsType<InMemoryBlobCache>(PluginContext.BlobCache);
            Assert.IsType<GuestClient>(PluginContext.GuestClient);
            // The shipped PosConfig.json sets false; without the file it would stay unset.
            Assert.False(PluginContext.PosConfig.IsEnabled);
            // Single demands that the start writes exactly one line.
            Assert.Equal($"INFO {Consts.PluginName} {Consts.ReleaseVersion} запущен", HostLog.Lines.Single());
        }

        [Fact]
        public void SerilogEventsReachHostLogWithTheirLevels()
        {
            Log.Error(new InvalidOperationException("boom"), "failed");
            Log.Error("error");
            Log.Information("info");
            Log.Warning("warning");
            Log.Fatal("fatal");
            // Skip(1) passes over the start line; Fatal is expected to arrive as ERROR, and an
            // exception adds its message after the text.
            Assert.Equal(new[] { "ERROR failed boom", "ERROR error", "INFO info", "WARN warning", "ERROR fatal" },
                HostLog.Lines.Skip(1));
        }
    }
}
