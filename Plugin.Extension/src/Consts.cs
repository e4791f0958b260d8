namespace Plugin.Extension
{
    /// <summary>
    /// Shared settings kept as compile-time constants. Their values are copied into every assembly
    /// that uses them, so a change here needs those assemblies rebuilt too.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        ///     Id модуля для получения лицензии BeInTouch
        /// </summary>
        public const int PluginLicenseModuleId = 21016318;

        /// <summary>
        ///     Pin для запросов в iiko из плагина
        /// </summary>
        public const string IikoUserPin = "<iiko-user-pin>";

        /// <summary>
        /// Sentry DSN for the monitoring endpoint; ElkUrl below is the second one.
        /// </summary>
        public const string SentryDsn = "https://<sentry-key>@sentry.example/60";

        /// <summary>
        ///     url to Elk
        /// </summary>
        public const string ElkUrl = "https://crm4rest.elk.example";

        /// <summary>
        ///     плагин работающий в продакшн выпускается как official
        ///     плагины на стадии тестирования и экспериментов выпускаются под значением preview
        /// </summary>
        public const string ReleaseType = "official";

        /// <summary>
        /// releaseVersion указывает версию релиза
        /// </summary>
        public const string ReleaseVersion = "7.6.3.2";

        /// <summary>
        ///     Имя проекта
        /// </summary>
        public const string ProjectName = "iiko-bit";

        /// <summary>
        ///     Имя плагина
        /// </summary>
        public const string PluginName = "Plugin.BeInTouch";

        /// <summary>
        ///     плагин будет запускаться только в том случае если совпадает SourceName.
        /// </summary>
        public const string SourceName = "plugin";
    }
}
