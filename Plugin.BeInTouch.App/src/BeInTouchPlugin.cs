using System;
using System.IO;
using Akavache;
using Clients.IikoCard.Pos;
using Newtonsoft.Json;
using Plugin.BeInTouch.App.Models;
using Plugin.Extension;
using Resto.Front.Api;
using Serilog;

namespace Plugin.BeInTouch.App
{
    /// <summary>
    /// Плагин BeInTouch: the class that the host creates.
    /// </summary>
    public sealed class BeInTouchPlugin : IFrontPlugin
    {
        /// <summary>
        /// Points Serilog at the host's log and fills PluginContext. Without PosConfig.json beside
        /// the assembly the POS stays disabled.
        /// </summary>
        public BeInTouchPlugin()
        {
            Log.Logger = new LoggerConfiguration().WriteTo.IikoSink().CreateLogger();
            var posConfigPath = Path.Combine(Path.GetDirectoryName(typeof(BeInTouchPlugin).Assembly.Location), PosConfig.FileName);
            PluginContext.BlobCache = new InMemoryBlobCache();
            PluginContext.GuestClient = new GuestClient();
            PluginContext.PosConfig = File.Exists(posConfigPath)
                ? JsonConvert.DeserializeObject<PosConfig>(File.ReadAllText(posConfigPath))
                : new PosConfig();
            Log.Information("{PluginName:l} {ReleaseVersion:l} запущен", Consts.PluginName, Consts.ReleaseVersion);
        }

        public void Dispose()
        {
            Log.CloseAndFlush();
        }
    }
}
