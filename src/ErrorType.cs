namespace GameUpdater
{
    /// <summary>
    /// Members have no explicit values, so inserting one renumbers every member after it.
    /// </summary>
    internal enum ErrorType
    {
        RTPOfferDownload,
        MissingExe,
        MissingIni,
        MissingReqFiles,
        System,
        General,
        Network,
        ServerNotResponding,
        GameIsRunning,
        XmlError,
        CleanInstallWrongDir,
        DeletingTooManyFiles
    }
}
