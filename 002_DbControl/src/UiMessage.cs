namespace DbControl
{
    /// <summary>
    /// Hands each user message to the attached monitor, which shows it in the status bar and
    /// writes it to the log.
    /// </summary>
    public static class UiMessage
    {
        public enum eType { Info, Warning, Error }

        public delegate void OnUiMessageDelegate(string statusBarMessage, string infoLogMessage, eType style);

        private static OnUiMessageDelegate monitor;

        public static void AttachMessageMonitor(OnUiMessageDelegate messageMonitor)
        {
            monitor = messageMonitor;
        }

        public static void Display(string statusBarMessage, string infoLogMessage, eType style)
        {
            monitor?.Invoke(statusBarMessage, infoLogMessage, style);
        }
    }

    /// <summary>
    /// Hands the messages of SQL scripts to every workspace that attached a handler.
    /// </summary>
    public static class UiResult
    {
        public enum eType { Info, Warning, Error }

        public delegate void OnUiResultDelegate(byte errorId, string infoLogMessage, eType style);

        private static OnUiResultDelegate monitors;

        public static void AttachMessageMonitor(OnUiResultDelegate messageMonitor)
        {
            monitors += messageMonitor;
        }

        public static void Display(byte errorId, string infoLogMessage, eType style)
        {
            monitors?.Invoke(errorId, infoLogMessage, style);
        }
    }
}
