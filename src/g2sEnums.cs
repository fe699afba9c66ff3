namespace g2sSysTrayApp
{
    /// <summary>
    /// Protocol indexes, the same as the keys of g2sConfigModel.ProtocolStringValue and the values
    /// the converters test.
    /// </summary>
    public static class g2sServerProtocolTypes
    {
        public enum AsEnum { FTP = 0, FTPS = 1, LOCAL = 2, GOOGLE = 3 }
    }

    /// <summary>
    /// The settings whose edit makes a cached Google token stale, as kept in isConfigUpdated.
    /// </summary>
    public static class g2sConfigUpdateIndex
    {
        public enum AsEnum { CNWFOLDER, USERNAME }
    }

    /// <summary>
    /// The data pages of CurrentSettings; 0 to 4 are the settings pages.
    /// </summary>
    public static class g2sTabsLeft
    {
        public enum AsEnum { Lock = 5, History = 6, HistoryByDate = 7 }
    }

    /// <summary>
    /// Values of g2sConfig.Operation.
    /// </summary>
    public static class OperationStatus
    {
        public const int READY = 0;
    }
}
