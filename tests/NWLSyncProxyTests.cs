/*
 * Runs NWLSyncProxy against the in-process test server, which acts as the cloud drive. It checks
 * how local notebooks in the SqlCe store and notebook files in the Documents/FenmeBexionary folder
 * are merged both ways. A separate SkyDriveWrapper, with its own refresh token, prepares and
 * inspects the cloud side, and SqlCeHelper prepares and reads the local side. The main test runs
 * several syncs in a row on one proxy and one cloud folder, so each step depends on what the
 * earlier steps left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engkoo.Ehc.Core;
using FMRadio.Core;
using SkyDriveSyncUtil;
using Xunit;

namespace Tests
{
    public class NWLSyncProxyTests
    {
        /// <summary>
        /// One shared timestamp, so values built with Now.AddDays compare exactly with what the
        /// sync stores.
        /// </summary>
        private static readonly DateTime Now = DateTime.UtcNow;
        private readonly SkyDriveWrapper _drive = new SkyDriveWrapper { RefreshTokenString = "seed-refresh" };
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sync-tests");

        /// <summary>
        /// Each test instance starts the shared server and makes the temp folder for upload files.
        /// It then exchanges the seed refresh token so that _drive can call the drive.
        /// </summary>
        public NWLSyncProxyTests()
        {
            TestServer.Start();
            Directory.CreateDirectory(_dir);
            Assert.True(_drive.RefreshToken());
        }

        /// <summary>
        /// Builds a notebook created 60 days ago and last changed by "Phone", holding the given
        /// words.
        /// </summary>
        private static NotebookData.NotebookUnit Notebook(string guid, string name, DateTime modified, bool deleted, params NotebookData.WordUnit[] words)
        {
            return new NotebookData.NotebookUnit { GUID = guid, DisplayName = name, CreateTime = Now.AddDays(-60), LastModifiedTime = modified, LastModifiedDevice = "Phone", DeletedFlag = deleted, Words = words.ToList() };
        }

        /// <summary>
        /// Times are given in days before Now, so a smaller modifiedDaysAgo means a newer edit.
        /// </summary>
        private static NotebookData.WordUnit Word(string headWord, string note, int addedDaysAgo, int modifiedDaysAgo)
        {
            return new NotebookData.WordUnit { HeadWord = headWord, Note = note, AddTime = Now.AddDays(-addedDaysAgo), LastModifiedTime = Now.AddDays(-modifiedDaysAgo) };
        }

        /// <summary>
        /// Serializes the notebook to a temp file with the cloud file's name, then uploads that
        /// file into the folder.
        /// </summary>
        private void Upload(string folderId, string name, NotebookData.NotebookUnit notebook)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, ObjectSerializer<NotebookData.NotebookUnit>.ToXml(notebook));
            Assert.True(_drive.UploadFile(folderId, path).Success);
        }

        /// <summary>
        /// Reads the names of a cloud folder's items from the "data" array of its listing.
        /// </summary>
        private List<string> CloudNames(string folderId)
        {
            return ((object[])_drive.GetContentInfoFromParent(folderId)["data"]).Select(i => (string)((Dictionary<string, object>)i)["name"]).ToList();
        }

        [Fact]
        public void SyncsTheNotebooksBothWays()
        {
            string documents = _drive.GetIdFromParent("", "Documents");
            string oldFolder = _drive.GetIdFromParent(documents, "FenmeBexionary");
            // Removes a FenmeBexionary folder left by an earlier run, so the first sync has to
            // create it.
            if (oldFolder != "")
            {
                Assert.True(_drive.DeleteFile(oldFolder, "FenmeBexionary"));
            }
            UserInfo user = new UserInfo { CID = "sync-user", RefreshToken = "sync-refresh" };
            SqlCeHelper.InsertUserInfo_Item(user);
            // At first only a local notebook exists, so the sync creates the cloud folder and
            // uploads the notebook under its GUID as the file name.
            SqlCeHelper.UpdateNotebookUnitOrNewWordList_Item(Notebook("local-only", "Local", Now.AddDays(-1), false, Word("tree", null, 2, 2)));
            NWLSyncProxy proxy = NWLSyncProxy.GetInstance();

            proxy.StartSync(user);

            string folder = _drive.GetIdFromParent(documents, "FenmeBexionary");
            Assert.NotEqual("", folder);
            Assert.Equal(new[] { "local-only" }, CloudNames(folder));
            Assert.Equal(NWLSyncState.UploadSuccessful, proxy.GetSyncStatus());
            UserInfo stored = SqlCeHelper.GetUserInfo_Cid("sync-user");
            // StartSync refreshes the user's token and stores the new refresh token and access
            // token back in the database.
            Assert.NotEqual("sync-refresh", stored.RefreshToken);
            Assert.False(string.IsNullOrEmpty(stored.AccessToken));

            // Sets up the conflicts. "both" exists on each side, with the cloud copy newer (2 days
            // old against 3). "cloud-only" has an older ".old" copy and a newer one, and
            // "deleted-cloud-only" is flagged deleted.
            SqlCeHelper.UpdateNotebookUnitOrNewWordList_Item(Notebook("both", "Local name", Now.AddDays(-3), false,
                Word("alpha", "local note", 30, 4), Word("beta", "mine", 20, 1)));
            Upload(folder, "both.xml", Notebook("both", "Cloud name", Now.AddDays(-2), false,
                Word("alpha", null, 10, 2), Word("beta", "theirs", 20, 3), Word("gamma", null, 1, 1)));
            Upload(folder, "cloud-only.old", Notebook("cloud-only", "Old copy", Now.AddDays(-5), false));
            Upload(folder, "cloud-only", Notebook("cloud-only", "New copy", Now.AddDays(-1), false));
            Upload(folder, "deleted-cloud-only", Notebook("deleted-cloud-only", "Gone", Now.AddDays(-40), true));

            proxy.StartSync(SqlCeHelper.GetUserInfo_Cid("sync-user"));

            Assert.Equal((int)NWLSyncResult.Successful, proxy.GetSyncResult());
            Assert.Equal(NWLSyncState.UploadSuccessful, proxy.GetSyncStatus());
            Dictionary<string, NotebookData.NotebookUnit> local = SqlCeHelper.GetNotebookUnitsFromDB().ToDictionary(n => n.GUID);
            // The newer cloud-only copy wins, and a notebook flagged deleted in the cloud is not
            // brought into the local store.
            Assert.Equal("New copy", local["cloud-only"].DisplayName);
            Assert.False(local.ContainsKey("deleted-cloud-only"));
            NotebookData.NotebookUnit merged = local["both"];
            // The notebook name follows the newer side: the cloud copy changed 2 days ago beats
            // the local one changed 3 days ago.
            Assert.Equal("Cloud name", merged.DisplayName);
            Dictionary<string, NotebookData.WordUnit> words = merged.Words.ToDictionary(w => w.HeadWord);
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, words.Keys.OrderBy(k => k));
            // For each word the later modification time wins, so cloud alpha at 2 days beats local
            // at 4, while the earlier AddTime is kept (30 days over 10). Cloud alpha's null Note
            // leaves the local note in place, and beta keeps the local "mine" edited 1 day ago.
            Assert.Equal(Now.AddDays(-2), words["alpha"].LastModifiedTime);
            Assert.Equal(Now.AddDays(-30), words["alpha"].AddTime);
            Assert.Equal("local note", words["alpha"].Note);
            Assert.Equal("mine", words["beta"].Note);
            // Uploads are named by GUID with no extension, so "both" now sits beside the uploaded
            // "both.xml". The ".old" and deleted files are no longer listed.
            Assert.Equal(new[] { "both", "both.xml", "cloud-only", "local-only" }, CloudNames(folder).OrderBy(n => n, StringComparer.Ordinal));

            // The folder goes from the cloud between download and upload, so the uploads fail.
            Assert.True(_drive.DeleteFile(folder, "FenmeBexionary"));
            // MergeLocalCloudFile is called on its own, outside StartSync, and reports its failure
            // through both the result and the status.
            proxy.MergeLocalCloudFile();
            Assert.Equal((int)NWLSyncResult.Failed, proxy.GetSyncResult());
            Assert.Equal(NWLSyncState.UploadFailed, proxy.GetSyncStatus());

            // A run stopped by a refused refresh token shows no earlier success.
            proxy.StartSync(SqlCeHelper.GetUserInfo_Cid("sync-user"));
            // This full sync recreates the folder and succeeds, so the Failed result below comes
            // from the refused token alone.
            Assert.Equal((int)NWLSyncResult.Successful, proxy.GetSyncResult());
            // The test server refuses an empty refresh token.
            UserInfo refused = new UserInfo { CID = "refused-after-success", RefreshToken = "" };
            SqlCeHelper.InsertUserInfo_Item(refused);
            proxy.StartSync(refused);
            Assert.Equal((int)NWLSyncResult.Failed, proxy.GetSyncResult());

            // A cloud file that is no notebook fails the merge.
            File.WriteAllText(Path.Combine(_dir, "broken"), "not a notebook");
            // The file, named "broken" with no extension, goes into the folder that the earlier
            // sync recreated.
            Assert.True(_drive.UploadFile(_drive.GetIdFromParent(documents, "FenmeBexionary"), Path.Combine(_dir, "broken")).Success);
            proxy.StartSync(SqlCeHelper.GetUserInfo_Cid("sync-user"));
            Assert.Equal(NWLSyncState.MergeFailed, proxy.GetSyncStatus());
            Assert.Equal((int)NWLSyncResult.Failed, proxy.GetSyncResult());
        }

        [Fact]
        public void FailsWhenTheTokenEndpointRefusesTheRefreshToken()
        {
            UserInfo user = new UserInfo { CID = "refused-user", RefreshToken = "" };
            SqlCeHelper.InsertUserInfo_Item(user);
            // A new proxy rather than the shared GetInstance one, so no state from other syncs
            // carries over.
            NWLSyncProxy proxy = new NWLSyncProxy();

            proxy.StartSync(user);

            Assert.Equal((int)NWLSyncResult.Failed, proxy.GetSyncResult());
            // The refused token stops the run at the download stage, so the status stays
            // DownloadStarted.
            Assert.Equal(NWLSyncState.DownloadStarted, proxy.GetSyncStatus());
        }
    }
}
