namespace ApplicationUpdate.Client
{
    /// <summary>
    /// How far the pending update got, as the updater's states record it.
    /// </summary>
    public enum UpdateInstallStage
    {
        EulaAccepted,
        DownloadComplete,
        StageSuccess
    }
}
