/*
 * Exercises SkyDriveWrapper against the in-process test server. It covers token refresh, folder
 * creation, upload, listing, download and delete, lookups by friendly name and the user profile.
 * It also covers the failure answers for unknown ids and for a wrapper with no token. The
 * constructor gets the access token that the drive calls need by exchanging the seed refresh
 * token, and the server hands back a new refresh token in its place.
 */
using System.Collections.Generic;
using System.IO;
using SkyDriveSyncUtil;
using Xunit;

namespace Tests
{
    public class SkyDriveWrapperTests
    {
        private readonly SkyDriveWrapper _drive = new SkyDriveWrapper { RefreshTokenString = "wrapper-refresh" };
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "wrapper-tests");

        public SkyDriveWrapperTests()
        {
            TestServer.Start();
            Directory.CreateDirectory(_dir);
            Assert.True(_drive.RefreshToken());
            Assert.NotEqual("wrapper-refresh", _drive.RefreshTokenString);
        }

        [Fact]
        public void CreatesUploadsListsDownloadsAndDeletesFiles()
        {
            string root = _drive.GetTopFolderId();
            SkyDriveWrapper.ResultSet folder = _drive.CreateFolder(root, "WrapperFiles");
            Assert.True(folder.Success);
            string folderId = (string)folder.Data["id"];
            // An empty parent id makes GetIdFromParent search the top folder that GetTopFolderId
            // returned.
            Assert.Equal(folderId, _drive.GetIdFromParent("", "WrapperFiles"));

            string file = Path.Combine(_dir, "words.xml");
            File.WriteAllText(file, "first");
            Assert.True(_drive.UploadFile(folderId, file).Success);
            File.WriteAllText(file, "second");
            // Uploading the same name again replaces the file: the listing holds one entry, and
            // the download gives the second text.
            Assert.True(_drive.UploadFile(folderId, file).Success);

            object[] listing = (object[])_drive.GetContentInfoFromParent(folderId)["data"];
            Assert.Single(listing);
            // GetIdFromParent finds an item by name and returns "" when there is none, as after
            // the delete below.
            string fileId = _drive.GetIdFromParent(folderId, "words.xml");
            Assert.Equal(fileId, ((Dictionary<string, object>)listing[0])["id"]);

            string local = Path.Combine(_dir, "downloaded.xml");
            Assert.True(_drive.DownloadFile(fileId, local));
            Assert.Equal("second", File.ReadAllText(local));

            Assert.True(_drive.DeleteFile(fileId, "words.xml"));
            Assert.Equal("", _drive.GetIdFromParent(folderId, "words.xml"));
        }

        [Fact]
        public void FindsFriendlyNamesAndTheUser()
        {
            string documents = _drive.GetIdFromParent(_drive.GetTopFolderId(), "Documents");
            // The friendly name "my_documents" resolves to the same Documents folder that is found
            // by name under the top folder.
            Assert.Equal(documents, _drive.GetIdFromFriendlyName("my_documents"));
            SkyDriveWrapper.ResultSet contents = _drive.GetContentsFromFriendlyName("my_documents");
            Assert.True(contents.Success);
            Assert.IsType<object[]>(contents.Data["data"]);

            SkyDriveWrapper.ResultSet user = _drive.GetUserInfo();
            Assert.True(user.Success);
            // GetUserInfo's Data carries at least an "id" and a "first_name" entry.
            Assert.False(string.IsNullOrEmpty((string)user.Data["id"]));
            Assert.NotNull(user.Data["first_name"]);
        }

        [Fact]
        public void ReportsUnknownIdsAndRefusedTokens()
        {
            string file = Path.Combine(_dir, "unknown.xml");
            File.WriteAllText(file, "text");
            string local = Path.Combine(_dir, "stale.xml");
            File.WriteAllText(local, "stale");

            // Unknown ids give a null listing, "" for ids, false Success or a false return rather
            // than exceptions.
            Assert.Null(_drive.GetContentInfoFromParent("folder.none"));
            Assert.Equal("", _drive.GetIdFromParent("folder.none", "x"));
            Assert.False(_drive.CreateFolder("folder.none", "x").Success);
            Assert.False(_drive.UploadFile("folder.none", file).Success);
            Assert.False(_drive.DeleteFile("file.none", "x"));
            Assert.False(_drive.DownloadFile("file.none", local));
            // A failed download leaves no file at the target path, not even the stale one that was
            // there before.
            Assert.False(File.Exists(local));
            Assert.Equal("", _drive.GetIdFromFriendlyName("nothing"));
            Assert.False(_drive.GetContentsFromFriendlyName("nothing").Success);

            // A wrapper with no refresh token cannot get an access token, so calls that need one
            // report failure and GetTopFolderId answers "".
            SkyDriveWrapper signedOut = new SkyDriveWrapper();
            Assert.False(signedOut.RefreshToken());
            Assert.False(signedOut.GetUserInfo().Success);
            Assert.Equal("", signedOut.GetTopFolderId());
        }
    }
}
