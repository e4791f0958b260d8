using Akavache;
using Clients.IikoCard.Pos.Interfaces;
using Plugin.BeInTouch.App.Interfaces;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Plugin.BeInTouch.App
{
    /// <summary>
    /// Контекст плагина. The start sets BlobCache, GuestClient and PosConfig.
    /// </summary>
    public static class PluginContext
    {
        /// <summary>
        /// The host's operation service.
        /// </summary>
        public static IOperationService Operations => Resto.Front.Api.PluginContext.Operations;

        /// <summary>
        /// Authenticates by Consts.IikoUserPin on every read; an unknown pin throws
        /// AuthenticationException.
        /// </summary>
        public static ICredentials Credentials => Operations.AuthenticateByPin(Consts.IikoUserPin);

        /// <summary>
        /// Локальный кэш.
        /// </summary>
        public static IBlobCache BlobCache { get; set; }

        /// <summary>
        /// Клиент iikoCard.
        /// </summary>
        public static IGuestClient GuestClient { get; set; }

        /// <summary>
        /// Настройки POS.
        /// </summary>
        public static IPosConfig PosConfig { get; set; }
    }
}
