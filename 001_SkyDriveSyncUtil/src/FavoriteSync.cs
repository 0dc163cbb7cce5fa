/*
 * Declares a two-value result and a fifteen-value progress state for a sync run, whose states run
 * through sign-in, download, merge, upload and clean, each started, successful or failed.
 */
namespace SkyDriveSyncUtil
{
    public enum FCSyncResult
    {
        Successful,
        Failed
    }

    public enum FCSyncState
    {
        NotSignedin,
        SignedinSuccessful,
        SignedinFailed,
        DownloadStarted,
        DownloadSuccessful,
        DownloadFailed,
        MergeStarted,
        MergeSuccessful,
        MergeFailed,
        UploadStarted,
        UploadSuccessful,
        UploadFailed,
        CleanStarted,
        CleanSuccussful,
        CleanFailed
    }
}
