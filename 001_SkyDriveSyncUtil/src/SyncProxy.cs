/*
 * Declares the result and progress state that NWLSyncProxy reports for a word-list sync run, its
 * states running sign-in, download, merge, upload and clean.
 */
namespace SkyDriveSyncUtil
{
    public enum NWLSyncResult
    {
        Successful,
        Failed
    }

    public enum NWLSyncState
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
