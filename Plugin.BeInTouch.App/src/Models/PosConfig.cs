using System;
using Plugin.BeInTouch.App.Interfaces;

namespace Plugin.BeInTouch.App.Models
{
    /// <summary>
    /// Настройки POS, read from PosConfig.json beside the plug-in's assembly.
    /// </summary>
    public class PosConfig : IPosConfig
    {
        public const string FileName = "PosConfig.json";

        public bool? IsEnabled { get; set; }

        public Guid? WalletId { get; set; }
    }
}
