namespace Plugin.BeInTouch.App.Enums
{
    /// <summary>
    /// Статус диагностики.
    /// </summary>
    public enum DiagnosticsStatus
    {
        Ok,
        Warning,
        Error
    }
}
