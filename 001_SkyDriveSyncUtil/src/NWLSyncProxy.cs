/*
 * Signs a user in to cloud storage through OAuth and keeps notebook word lists in step between the
 * local database and one cloud folder. SignIn starts authorization, and the wrapper's
 * SigninComplete event fills _userInfo and stores it. StartSync refreshes the tokens and then runs
 * the stages in one synchronous chain: download, merge of the cloud files with each other and with
 * local notebooks, upload, then deletion of expired cloud files. The stages pass data through the
 * folder id, _cloudNotebooks, _uploadingFiles, _expiredFiles and two temp folders, and each stage
 * records progress in _syncState for callers of GetSyncStatus and GetSyncResult. Each stage
 * catches its own exceptions and records a failed state instead of throwing.
 */
namespace SkyDriveSyncUtil
{
    using Engkoo.Ehc.Core;
    using FMRadio.Core;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public class NWLSyncProxy
    {
        /// <summary>
        /// Both folder names are relative and are appended to the temp path; for example, a temp
        /// path of C:\Temp\ gives C:\Temp\FenmeBex\SkyDriveSync\NewWordList\Download. Each folder
        /// is emptied at the start of its stage.
        /// </summary>
        private const string DOWNLOAD_FOLDER_NAME = @"FenmeBex\SkyDriveSync\NewWordList\Download";
        private const string UPLOAD_FOLDER_NAME = @"FenmeBex\SkyDriveSync\NewWordList\Upload";
        /// <summary>
        /// SignIn and StartSync both copy these three values into the wrapper, and Logout builds
        /// its URL from the client id and redirect URI.
        /// </summary>
        private const string CLIENTID = "YOUR_CLIENT_ID";
        private const string CLIENTSECRET = "YOUR_CLIENT_SECRET";
        private const string REDIRECTURI = "https://login.live.com/oauth20_desktop.srf";
        private static NWLSyncProxy _instance;
        private NWLSyncState _syncState;
        /// <summary>
        /// Only the end of UploadToCloud sets Successful; every other path leaves or sets Failed.
        /// </summary>
        private NWLSyncResult _syncResult = NWLSyncResult.Failed;
        private SkyDriveWrapper _skyDrive = new SkyDriveWrapper();
        /// <summary>
        /// Reset to true by each SignIn and cleared when SignIn throws; while false, a merge stops
        /// after reading the cloud files, so the local merge, upload and cleanup do not run.
        /// </summary>
        private bool _bContinueSync = true;
        /// <summary>
        /// Set by DownloadFromCloud once the folder is found or created, then used as the target of
        /// uploads and the folder searched for deletions.
        /// </summary>
        private string _skyDriveDictFolderId = "";
        /// <summary>
        /// Filled by MergeLocalCloudFile, cleared at the start of each merge, and consumed by
        /// DeleteExpiredFiles.
        /// </summary>
        private List<string> _expiredFiles = new List<string>();
        /// <summary>
        /// Thirty days: deleted notebooks unchanged for at least this long are queued for cloud
        /// deletion, and deleted words older than this are dropped during a word merge.
        /// </summary>
        private TimeSpan _expireThreshold = new TimeSpan(30, 0, 0, 0);
        /// <summary>
        /// Cloud notebooks keyed by GUID, one per GUID, rebuilt by every merge.
        /// </summary>
        private Dictionary<string, NotebookData.NotebookUnit> _cloudNotebooks = new Dictionary<string, NotebookData.NotebookUnit>();
        /// <summary>
        /// Full paths of files written by LocalCloudFileMerge; UploadToCloud sends them and clears
        /// the list, and SignIn also clears it.
        /// </summary>
        private List<string> _uploadingFiles = new List<string>();
        public UserInfo _userInfo = new UserInfo();

        /// <summary>
        /// Subscribing here routes the outcome of every SignIn to _skyDrive_SigninComplete.
        /// </summary>
        public NWLSyncProxy()
        {
            this._syncState = NWLSyncState.NotSignedin;
            this._skyDrive.SigninComplete += new SkyDriveWrapper.SigninCompleteDelegate(this._skyDrive_SigninComplete);
        }

        /// <summary>
        /// Cast of NWLSyncResult, so 0 means Successful and 1 means Failed.
        /// </summary>
        public int GetSyncResult()
        {
            return (int) this._syncResult;
        }

        public NWLSyncState GetSyncStatus()
        {
            return this._syncState;
        }

        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance afterward.
        /// </summary>
        public static NWLSyncProxy GetInstance()
        {
            if (_instance == null)
            {
                _instance = new NWLSyncProxy();
            }
            return _instance;
        }

        /// <summary>
        /// Finds a top-level window by its exact title and posts it a user-defined update message
        /// without waiting; nothing is sent when no such window exists.
        /// </summary>
        public static void NotifyNewWordList()
        {
            IntPtr hWnd = Win32Helper.FindWindow(null, "必应生词本");
            if (hWnd != IntPtr.Zero)
            {
                Win32Helper.PostMessage(hWnd, Win32Helper.WM_USER_UPDATE_WORDLIST, 0, 0);
            }
        }

        /// <summary>
        /// Loads the logout URL in a WebBrowser, pumping window messages until the page completes,
        /// and only then clears the wrapper's tokens. Exceptions are swallowed, so a failure before
        /// the clearing leaves tokens and state unchanged.
        /// </summary>
        public void Logout()
        {
            try
            {
                string str = string.Format("https://login.live.com/oauth20_logout.srf?client_id={0}&redirect_uri={1}", CLIENTID, REDIRECTURI);
                using (WebBrowser wb = new WebBrowser())
                {
                    wb.Navigate(str);
                    while (wb.ReadyState != WebBrowserReadyState.Complete)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                this._skyDrive.AccessToken = string.Empty;
                this._skyDrive.RefreshTokenString = string.Empty;
                this._syncState = NWLSyncState.NotSignedin;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resets the run state, copies the client settings and asks the wrapper to sign in with an
        /// authorization-code URL whose scopes include wl.offline_access. The outcome is reported
        /// through the SigninComplete handler.
        /// </summary>
        public void SignIn()
        {
            try
            {
                this._syncState = NWLSyncState.NotSignedin;
                this._bContinueSync = true;
                this._uploadingFiles.Clear();
                this._skyDrive.ClientId = CLIENTID;
                this._skyDrive.ClientSecret = CLIENTSECRET;
                this._skyDrive.RedirectUri = REDIRECTURI;
                string url = string.Format("https://login.live.com/oauth20_authorize.srf?client_id={0}&scope=wl.signin%20wl.skydrive_update%20wl.basic%20wl.skydrive%20wl.offline_access&response_type=code&redirect_uri={1}", CLIENTID, REDIRECTURI);
                this._skyDrive.SignInSkyDrive(url, "NewWordList");
            }
            catch (Exception)
            {
                // A failed sign-in start disables merge and upload until the next sign-in.
                this._bContinueSync = false;
            }
        }

        /// <summary>
        /// On success, fetches the profile and copies it with the wrapper's current tokens into
        /// _userInfo, then stores that record by CID. If GetUserInfo returns null, the state stays
        /// SignedinSuccessful and _userInfo is left as it was.
        /// </summary>
        private void _skyDrive_SigninComplete(bool result)
        {
            try
            {
                if (result)
                {
                    this._syncState = NWLSyncState.SignedinSuccessful;
                    SkyDriveWrapper.ResultSet rs = this._skyDrive.GetUserInfo();
                    if (rs != null)
                    {
                        // "id" is read without a null check, unlike the name fields, so a missing
                        // id throws, and the catch below reports the sign-in as failed.
                        this._userInfo.CID = rs.Data["id"].ToString();
                        this._userInfo.FirstName = (rs.Data["first_name"] == null) ? string.Empty : rs.Data["first_name"].ToString();
                        this._userInfo.LastName = (rs.Data["last_name"] == null) ? string.Empty : rs.Data["last_name"].ToString();
                        this._userInfo.AccessToken = this._skyDrive.AccessToken;
                        this._userInfo.RefreshToken = this._skyDrive.RefreshTokenString;
                        this._userInfo.IsLogin = true;
                        // A CID not yet stored is inserted; a known one only has its login status
                        // updated.
                        UserInfo item = SqlCeHelper.GetUserInfo_Cid(this._userInfo.CID);
                        if (item == null)
                        {
                            SqlCeHelper.InsertUserInfo_Item(this._userInfo);
                        }
                        else
                        {
                            SqlCeHelper.UpdateUserInfo_LoginStatus(this._userInfo);
                        }
                    }
                }
                else
                {
                    this._syncState = NWLSyncState.SignedinFailed;
                }
            }
            catch (Exception)
            {
                this._syncState = NWLSyncState.SignedinFailed;
            }
        }

        /// <summary>
        /// Expects userInfo to hold the CID and tokens from an earlier sign-in. The token is
        /// refreshed and both new tokens are written back to the database before any download, and
        /// the whole chain up to cleanup finishes inside this call. Later stages catch their own
        /// exceptions, so this catch covers only the token setup.
        /// </summary>
        public void StartSync(UserInfo userInfo)
        {
            try
            {
                // Each run starts as Failed, as the first one does; only a finished upload reports
                // Successful.
                this._syncResult = NWLSyncResult.Failed;
                this._skyDrive.UID = userInfo.CID;
                this._skyDrive.AccessToken = userInfo.AccessToken;
                this._skyDrive.RefreshTokenString = userInfo.RefreshToken;
                this._skyDrive.ClientId = CLIENTID;
                this._skyDrive.ClientSecret = CLIENTSECRET;
                this._skyDrive.RedirectUri = REDIRECTURI;
                // The refreshed tokens are read back from the wrapper's properties on the next two
                // lines.
                this._skyDrive.RefreshToken();
                SqlCeHelper.UpdateUserInfo_Column(userInfo.CID, "AccessToken", this._skyDrive.AccessToken);
                SqlCeHelper.UpdateUserInfo_Column(userInfo.CID, "RefreshToken", this._skyDrive.RefreshTokenString);
                this.DownloadFromCloud();
            }
            catch (Exception)
            {
                this._syncResult = NWLSyncResult.Failed;
            }
        }

        private void DownloadFromCloud()
        {
            try
            {
                this._syncState = NWLSyncState.DownloadStarted;
                // An empty top folder id ends the run silently, with the state still
                // DownloadStarted.
                string topfolderId = this._skyDrive.GetTopFolderId();
                if (!string.IsNullOrEmpty(topfolderId))
                {
                    // Folder path Documents/FenmeBexionary is found or created one level at a
                    // time; if a create fails the run stops silently with the state still
                    // DownloadStarted.
                    string documentId = this._skyDrive.GetIdFromParent(topfolderId, "Documents");
                    if (string.IsNullOrEmpty(documentId))
                    {
                        SkyDriveWrapper.ResultSet dr = this._skyDrive.CreateFolder(topfolderId, "Documents");
                        if (dr.Success)
                        {
                            documentId = (string) dr.Data["id"];
                        }
                        else
                        {
                            return;
                        }
                    }
                    string fenmebexFolderId = this._skyDrive.GetIdFromParent(documentId, "FenmeBexionary");
                    if (string.IsNullOrEmpty(fenmebexFolderId))
                    {
                        SkyDriveWrapper.ResultSet dr = this._skyDrive.CreateFolder(documentId, "FenmeBexionary");
                        if (dr.Success)
                        {
                            fenmebexFolderId = (string) dr.Data["id"];
                        }
                        else
                        {
                            return;
                        }
                    }
                    this._skyDriveDictFolderId = fenmebexFolderId;
                    // The folder listing holds a "data" collection with one dictionary per item,
                    // and the loop below reads each item's "id" and "name".
                    Dictionary<string, object> fileinfo = this._skyDrive.GetContentInfoFromParent(this._skyDriveDictFolderId);
                    if ((fileinfo != null) && (fileinfo.Count >= 0))
                    {
                        ICollection<object> data = fileinfo["data"] as ICollection<object>;
                        // CreateDirectory also returns an existing folder; emptying it makes the
                        // merge read only files fetched in this run.
                        System.IO.DirectoryInfo dir = System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + DOWNLOAD_FOLDER_NAME);
                        foreach (System.IO.FileInfo file in dir.GetFiles())
                        {
                            file.Delete();
                        }
                        foreach (object item in data)
                        {
                            Dictionary<string, object> info = (Dictionary<string, object>) item;
                            string fileId = (string) info["id"];
                            string strFileName = (string) info["name"];
                            // The local path is built from the cloud file name, so a name such as
                            // "..\x" would resolve outside the folder; the check below skips any
                            // such item.
                            string strPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), DOWNLOAD_FOLDER_NAME + @"\" + strFileName);
                            if (!IsInsideFolder(dir.FullName, strPath))
                            {
                                continue;
                            }
                            this._skyDrive.DownloadFile(fileId, strPath);
                        }
                        this._syncState = NWLSyncState.DownloadSuccessful;
                        this.MergeLocalCloudFile();
                    }
                }
            }
            catch (Exception)
            {
                this._syncState = NWLSyncState.DownloadFailed;
            }
        }

        /// <summary>
        /// Both paths are normalized, and the root gets exactly one trailing separator, so a
        /// sibling sharing the prefix does not match. For example, with folder C:\T\D, the path
        /// C:\T\D\..\x resolves to C:\T\x and C:\T\D2\x does not start with C:\T\D\, so both return
        /// false. The comparison ignores case, and any path error also returns false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                string full = System.IO.Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Groups the downloaded files by notebook GUID and queues every copy older than the newest
        /// in its group for deletion. It then keeps one notebook per GUID in _cloudNotebooks,
        /// queues long-deleted notebooks as expired, and, while _bContinueSync holds, merges with
        /// local notebooks and uploads.
        /// </summary>
        public void MergeLocalCloudFile()
        {
            try
            {
                this._syncState = NWLSyncState.MergeStarted;
                this._expiredFiles.Clear();
                this._cloudNotebooks = new Dictionary<string, NotebookData.NotebookUnit>();
                // Expects DownloadFromCloud to have filled this folder; a file that fails to parse
                // ends the whole merge through the catch, which reports MergeFailed.
                string[] cloudfiles = System.IO.Directory.GetFiles(System.IO.Path.Combine(System.IO.Path.GetTempPath(), DOWNLOAD_FOLDER_NAME));
                Dictionary<string, List<string>> mergedic = new Dictionary<string, List<string>>();
                Dictionary<string, DateTime> fileToTimeDic = new Dictionary<string, DateTime>();
                foreach (string path in cloudfiles)
                {
                    string str = System.IO.File.ReadAllText(path);
                    NotebookData.NotebookUnit notebook = ObjectSerializer<NotebookData.NotebookUnit>.FromXml(str, null);
                    if (!mergedic.ContainsKey(notebook.GUID))
                    {
                        mergedic.Add(notebook.GUID, new List<string>());
                    }
                    mergedic[notebook.GUID].Add(path);
                    // Paths from a single directory listing are unique, so this Add cannot
                    // collide.
                    fileToTimeDic.Add(path, notebook.LastModifiedTime);
                }
                List<string> deletefileList = new List<string>();
                // Example: copies a, b and c of GUID G with times 1, 3 and 3 give a newest time of
                // 3, so only a is queued. Both b and c stay, because the comparison below is
                // strict.
                foreach (KeyValuePair<string, List<string>> item in mergedic)
                {
                    if (item.Value.Count > 1)
                    {
                        // Starts below every time, so the newest copy is kept however old it is.
                        DateTime newestTime = DateTime.MinValue;
                        foreach (string path in item.Value)
                        {
                            if (fileToTimeDic[path] > newestTime)
                            {
                                newestTime = fileToTimeDic[path];
                            }
                        }
                        foreach (string path in item.Value)
                        {
                            if (fileToTimeDic[path] < newestTime)
                            {
                                deletefileList.Add(path);
                            }
                        }
                    }
                }
                foreach (string path in deletefileList)
                {
                    // These entries are full local paths, while the ones added below are bare file
                    // names; DeleteExpiredFiles resolves both by file name.
                    this._expiredFiles.Add(path);
                }
                foreach (string path in cloudfiles)
                {
                    // Each kept file is read and parsed a second time here.
                    if (!deletefileList.Contains(path))
                    {
                        string str = System.IO.File.ReadAllText(path);
                        NotebookData.NotebookUnit notebook = ObjectSerializer<NotebookData.NotebookUnit>.FromXml(str, null);
                        // A notebook deleted 31 days ago is queued, while one deleted 29 days ago
                        // is not. A queued notebook still enters _cloudNotebooks and takes part in
                        // the local merge.
                        if (notebook.DeletedFlag && (DateTime.UtcNow.Subtract(notebook.LastModifiedTime) >= this._expireThreshold))
                        {
                            this._expiredFiles.Add(System.IO.Path.GetFileName(path));
                        }
                        // Where several copies of a GUID survive with equal times, the one listed
                        // first by GetFiles is used.
                        if (!this._cloudNotebooks.ContainsKey(notebook.GUID))
                        {
                            this._cloudNotebooks.Add(notebook.GUID, notebook);
                        }
                    }
                }
                // The state becomes MergeSuccessful even when the local merge is skipped.
                if (this._bContinueSync)
                {
                    this.LocalCloudFileMerge();
                }
                this._syncState = NWLSyncState.MergeSuccessful;
                if (this._bContinueSync)
                {
                    this.UploadToCloud();
                }
            }
            catch (Exception)
            {
                this._syncState = NWLSyncState.MergeFailed;
                this._syncResult = NWLSyncResult.Failed;
            }
        }

        /// <summary>
        /// Writes one upload file per local notebook: local-only notebooks as stored, and shared
        /// GUIDs merged through MergeWords. Merged notebooks, and cloud-only notebooks not flagged
        /// deleted, are then written to the local database. Cloud-only notebooks are not queued for
        /// upload, and any exception passes to MergeLocalCloudFile's catch.
        /// </summary>
        private void LocalCloudFileMerge()
        {
            System.IO.DirectoryInfo dir = System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + UPLOAD_FOLDER_NAME);
            foreach (System.IO.FileInfo file in dir.GetFiles())
            {
                file.Delete();
            }
            List<NotebookData.NotebookUnit> localNotebooks = SqlCeHelper.GetNotebookUnitsFromDB();
            Dictionary<string, NotebookData.NotebookUnit> localDict = new Dictionary<string, NotebookData.NotebookUnit>();
            if (localNotebooks != null)
            {
                foreach (NotebookData.NotebookUnit item in localNotebooks)
                {
                    // A GUID that appears twice in the database makes Add throw, which ends the
                    // run as MergeFailed.
                    localDict.Add(item.GUID, item);
                }
            }
            List<NotebookData.NotebookUnit> mergedNotebooks = new List<NotebookData.NotebookUnit>();
            foreach (KeyValuePair<string, NotebookData.NotebookUnit> item in localDict)
            {
                string outputPath;
                if (!this._cloudNotebooks.ContainsKey(item.Key))
                {
                    // The upload file is named by the GUID alone, with no extension.
                    outputPath = System.IO.Path.GetTempPath() + UPLOAD_FOLDER_NAME + @"\" + item.Key;
                    System.IO.File.WriteAllText(outputPath, ObjectSerializer<NotebookData.NotebookUnit>.ToXml(item.Value));
                    this._uploadingFiles.Add(outputPath);
                    continue;
                }
                NotebookData.NotebookUnit newNotebook = this.MergeWords(item.Value, this._cloudNotebooks[item.Key]);
                mergedNotebooks.Add(newNotebook);
                outputPath = System.IO.Path.GetTempPath() + UPLOAD_FOLDER_NAME + @"\" + newNotebook.GUID;
                System.IO.File.WriteAllText(outputPath, ObjectSerializer<NotebookData.NotebookUnit>.ToXml(newNotebook));
                this._uploadingFiles.Add(outputPath);
            }
            foreach (KeyValuePair<string, NotebookData.NotebookUnit> item in this._cloudNotebooks)
            {
                // A cloud-only notebook flagged deleted is neither stored locally nor uploaded
                // again.
                if (!localDict.ContainsKey(item.Key) && !item.Value.DeletedFlag)
                {
                    mergedNotebooks.Add(item.Value);
                }
            }
            foreach (NotebookData.NotebookUnit item in mergedNotebooks)
            {
                SqlCeHelper.UpdateNotebookUnitOrNewWordList_Item(item);
            }
        }

        /// <summary>
        /// Equal times return the local notebook unchanged, and a newer side flagged deleted wins
        /// whole. For example, local time 5 deleted against cloud time 3 returns local. In every
        /// other case the words of both sides are merged by headword into a new notebook.
        /// </summary>
        private NotebookData.NotebookUnit MergeWords(NotebookData.NotebookUnit localnotebook, NotebookData.NotebookUnit cloudnotebook)
        {
            if (localnotebook.LastModifiedTime == cloudnotebook.LastModifiedTime)
            {
                return localnotebook;
            }
            if ((localnotebook.LastModifiedTime > cloudnotebook.LastModifiedTime) && localnotebook.DeletedFlag)
            {
                return localnotebook;
            }
            if ((localnotebook.LastModifiedTime < cloudnotebook.LastModifiedTime) && cloudnotebook.DeletedFlag)
            {
                return cloudnotebook;
            }
            // Within each side, the later LastModifiedTime wins for a headword and a tie keeps the
            // first one seen. A cloud word replaces a local one only when it is strictly newer.
            Dictionary<string, NotebookData.WordUnit> newWords = new Dictionary<string, NotebookData.WordUnit>();
            if (localnotebook.Words != null)
            {
                foreach (NotebookData.WordUnit item in localnotebook.Words)
                {
                    // Deleted words older than the threshold are skipped, so the merged notebook
                    // no longer carries them.
                    if (item.DeletedFlag && (DateTime.UtcNow.Subtract(item.LastModifiedTime) > this._expireThreshold))
                    {
                        continue;
                    }
                    if (!newWords.ContainsKey(item.HeadWord))
                    {
                        newWords.Add(item.HeadWord, item);
                        continue;
                    }
                    if (newWords[item.HeadWord].LastModifiedTime < item.LastModifiedTime)
                    {
                        newWords[item.HeadWord] = item;
                    }
                }
            }
            if (cloudnotebook.Words != null)
            {
                foreach (NotebookData.WordUnit item in cloudnotebook.Words)
                {
                    if (item.DeletedFlag && (DateTime.UtcNow.Subtract(item.LastModifiedTime) > this._expireThreshold))
                    {
                        continue;
                    }
                    if (!newWords.ContainsKey(item.HeadWord))
                    {
                        newWords.Add(item.HeadWord, item);
                        continue;
                    }
                    if (newWords[item.HeadWord].LastModifiedTime < item.LastModifiedTime)
                    {
                        // The replacing cloud word keeps the earlier AddTime of the two. Year 1
                        // marks an unset time: if that earlier value is unset, the cloud word's
                        // own AddTime is used when set, and otherwise its LastModifiedTime.
                        DateTime addTime = newWords[item.HeadWord].AddTime;
                        DateTime itemTime = item.AddTime;
                        item.AddTime = (addTime < itemTime) ? addTime : itemTime;
                        if (item.AddTime.Year == 1)
                        {
                            item.AddTime = (itemTime.Year != 1) ? itemTime : item.LastModifiedTime;
                        }
                        // A cloud word with no note inherits the note of the word it replaces.
                        if ((item.Note == null) && (newWords[item.HeadWord].Note != null))
                        {
                            item.Note = newWords[item.HeadWord].Note;
                        }
                        newWords[item.HeadWord] = item;
                    }
                }
            }
            // The current UTC time makes the merged notebook newer than both inputs. The display
            // name comes from the newer side; equal times returned earlier, so the else branch
            // means the cloud side is newer. CreateTime and GUID come from the local notebook, and
            // other notebook fields are not copied.
            NotebookData.NotebookUnit newNotebook = new NotebookData.NotebookUnit();
            newNotebook.LastModifiedTime = DateTime.UtcNow;
            if (localnotebook.LastModifiedTime > cloudnotebook.LastModifiedTime)
            {
                newNotebook.DisplayName = localnotebook.DisplayName;
                newNotebook.LastModifiedDevice = "Desktop";
            }
            else
            {
                newNotebook.DisplayName = cloudnotebook.DisplayName;
                newNotebook.LastModifiedDevice = "Desktop";
            }
            newNotebook.CreateTime = localnotebook.CreateTime;
            newNotebook.GUID = localnotebook.GUID;
            newNotebook.Words = new List<NotebookData.WordUnit>(newWords.Values);
            return newNotebook;
        }

        /// <summary>
        /// Uploads each queued file to the dictionary folder, then runs cleanup, notifies the
        /// word-list window and sets the final state and result. With no queued files the run still
        /// ends Successful. An exception, including one from DeleteExpiredFiles, ends as
        /// UploadFailed and skips the notification.
        /// </summary>
        public void UploadToCloud()
        {
            try
            {
                this._syncState = NWLSyncState.UploadStarted;
                bool bUploadFailed = false;
                foreach (string path in this._uploadingFiles)
                {
                    SkyDriveWrapper.ResultSet rs = this._skyDrive.UploadFile(this._skyDriveDictFolderId, path);
                    // The state reflects only the last file until the end of the run; any failure
                    // makes the run's state UploadFailed and its result Failed.
                    if (rs.Success)
                    {
                        this._syncState = NWLSyncState.UploadSuccessful;
                    }
                    else
                    {
                        this._syncState = NWLSyncState.UploadFailed;
                        this._syncResult = NWLSyncResult.Failed;
                        bUploadFailed = true;
                    }
                }
                // The queue is cleared even after failed uploads, so those files are not sent
                // again by this list; the next merge rewrites every local notebook.
                this._uploadingFiles.Clear();
                if (this._bContinueSync)
                {
                    this.DeleteExpiredFiles();
                }
                NotifyNewWordList();
                // This overwrites the CleanSuccussful state left by DeleteExpiredFiles.
                this._syncState = bUploadFailed ? NWLSyncState.UploadFailed : NWLSyncState.UploadSuccessful;
                this._syncResult = bUploadFailed ? NWLSyncResult.Failed : NWLSyncResult.Successful;
            }
            catch (Exception)
            {
                this._syncState = NWLSyncState.UploadFailed;
                this._syncResult = NWLSyncResult.Failed;
            }
        }

        /// <summary>
        /// Has no catch of its own, so errors reach the caller, which is UploadToCloud's catch when
        /// called from there. The queue is not cleared here; the next merge clears it.
        /// </summary>
        public void DeleteExpiredFiles()
        {
            this._syncState = NWLSyncState.CleanStarted;
            foreach (string path in this._expiredFiles)
            {
                // The stage holds local paths and file names; each is resolved to its item id in
                // the dictionary folder, which DeleteFile deletes.
                this._skyDrive.DeleteFile(this._skyDrive.GetIdFromParent(this._skyDriveDictFolderId, System.IO.Path.GetFileName(path)), path);
            }
            this._syncState = NWLSyncState.CleanSuccussful;
        }
    }
}
