using System;

namespace Plugin.BeInTouch.App.Interfaces
{
    /// <summary>
    /// Настройки POS.
    /// </summary>
    public interface IPosConfig
    {
        /// <summary>
        /// POS включен; an unset value counts as disabled.
        /// </summary>
        bool? IsEnabled { get; }

        /// <summary>
        /// Id основного кошелька.
        /// </summary>
        Guid? WalletId { get; }
    }
}
