/*
 * Wraps an OAuth sign-in hosted in a WebBrowser, plus a set of synchronous REST calls against the
 * Live storage API. The constructor builds a hidden form around the browser, and SignInSkyDrive
 * points it at the caller's sign-in URL. The browser event handlers then inspect each URL for a
 * denial, a token or an authorization code, store what they find in fields and raise
 * SigninComplete. A code is exchanged at the token endpoint for access and refresh tokens, and
 * RefreshToken later renews them the same way. Every other public method builds a URL from the
 * current access token, sends one request through HttpUtil, turns the expected status into parsed
 * JSON via JsonParse and closes the response. ClientId, ClientSecret and RedirectUri must
 * therefore be set before a code arrives, and a token must be held before any storage call.
 */
using Microsoft.Internal.JSON;
using SkyDriveSyncUtil.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using FMRadio.Core;

namespace SkyDriveSyncUtil
{
    public class SkyDriveWrapper
    {
        /// <summary>
        /// Outcome of one storage call: a success flag, an error text (empty on the success paths)
        /// and the parsed JSON body, which every failure path leaves null.
        /// </summary>
        public class ResultSet
        {
            private bool _ret;
            private string _error;
            private Dictionary<string, object> _data;

            public ResultSet(bool result, string errorMsg, Dictionary<string, object> data)
            {
                _ret = result;
                _error = errorMsg;
                _data = data;
            }

            public bool Success 
            {
                get
                {
                    return _ret;
                }
            }

            public string ErrorMsg
            {
                get
                {
                    return _error;
                }
            }

            public Dictionary<string, object> Data 
            {
                get
                {
                    return _data;
                }
            }
        }

        /// <summary>
        /// Root of the storage REST calls and the token endpoint, read once from appSettings.
        /// </summary>
        private static readonly string LiveApiUrl = System.Configuration.ConfigurationManager.AppSettings["LiveApiUrl"] ?? "https://apis.live.net/v5.0/";
        /// <summary>
        /// Both the authorization-code exchange and RefreshToken post to this address. As a static
        /// readonly field it is read once per process, so changing appSettings later has no effect.
        /// </summary>
        private static readonly string LiveTokenUrl = System.Configuration.ConfigurationManager.AppSettings["LiveTokenUrl"] ?? "https://login.live.com/oauth20_token.srf";

        /// <summary>
        /// Raised with true once a token or code has been taken from the browser, or when the
        /// consent-update page is skipped, and with false when the URL reports access_denied.
        /// </summary>
        public delegate void SigninCompleteDelegate(bool result);
        public event SigninCompleteDelegate SigninComplete;
        /// <summary>
        /// The form is reused across sign-ins: closing only hides it, and only ReleaseObjects
        /// disposes it.
        /// </summary>
        public Form _browserForm = new Form();

        private WebBrowser _signInBrowser = new WebBrowser();    
        private string _accessToken = string.Empty;
        /// <summary>
        /// Kept as text because it comes either straight from a URL parameter or from the token
        /// response's expires_in value via ToString.
        /// </summary>
        private string _expireTime = string.Empty;
        private string _refreshToken = string.Empty;
        /// <summary>
        /// Short-lived authorization code read from the redirect URL. GetAccessTokenFromCode uses
        /// it for a single exchange.
        /// </summary>
        private string _code = string.Empty;
        private string _clientSecret = string.Empty;
        private string _clientId = string.Empty;
        private string _redirectUri = string.Empty;
        private string _uid = string.Empty;        

        /// <summary>
        /// Both browser handlers are attached before any navigation so the first page load is
        /// already observed. The form starts hidden and is shown only by SignInSkyDrive.
        /// </summary>
        public SkyDriveWrapper()
        {
            _signInBrowser.Dock = DockStyle.Fill;
            _signInBrowser.Name = "SignIn";
            _signInBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(SignInBrowser_OnDocumentComplete);
            _signInBrowser.Navigating += new WebBrowserNavigatingEventHandler(SignInBrowser_OnBeforeNavigate);
            _browserForm.Controls.Add(_signInBrowser);
            _browserForm.Height = 660;
            _browserForm.Width = 600;
            _browserForm.FormBorderStyle = FormBorderStyle.FixedSingle;
            _browserForm.Icon = Resources.NewWordList;
            _browserForm.Hide();
            // Closing is intercepted so the user's close button hides the window instead of
            // disposing it.
            _browserForm.FormClosing += new FormClosingEventHandler(_browserForm_FormClosing);
        }
        
        public string AccessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }

        public string RefreshTokenString
        {
            get { return _refreshToken; }
            set { _refreshToken = value; }
        }

        public string UID
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public string ExpireTime
        {
            get { return _expireTime; }
            set { _expireTime = value; }
        }

        public string ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }

        public string RedirectUri
        {
            get { return _redirectUri; }
            set { _redirectUri = value; }
        }

        public string ClientSecret
        {
            get { return _clientSecret; }
            set { _clientSecret = value; }
        }

        /// <summary>
        /// Cancelling the close keeps the form and browser alive. Without it, closing a form shown
        /// with Show disposes it, and the next SignInSkyDrive would touch disposed controls.
        /// </summary>
        private void _browserForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _browserForm.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Runs before each navigation. Any URL containing access_denied is stopped, reported with
        /// a message box and signalled as failure. Once a token is already held, a move to the
        /// account consent-update page is cancelled and treated as a finished sign-in, so that page
        /// is never displayed.
        /// </summary>
        private void SignInBrowser_OnBeforeNavigate(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (e.Url.ToString().Contains("access_denied"))
            {                
                e.Cancel = true;
                MessageBox.Show("获取用户授权失败");
                SigninComplete(false);
            }

            if (!string.IsNullOrEmpty(_accessToken) && e.Url.ToString().Contains("account.live.com/Consent/Update?"))
            {
                e.Cancel = true;
                _browserForm.Hide();
                SigninComplete(true);
            }
        }        

        /// <summary>
        /// from only picks the window icon: "NewWordList" or "FlashCard"; any other value keeps the
        /// current icon. Navigation is asynchronous, so this returns before sign-in ends and the
        /// result arrives through SigninComplete.
        /// </summary>
        public void SignInSkyDrive(string url, string from = "NewWordList")
        {
            if (from == "NewWordList")
            {
                this._browserForm.Icon = Resources.NewWordList;
            }
            else if (from == "FlashCard")
            {
                this._browserForm.Icon = Resources.FlashCards;
            }
            
            if (url == null)
            {
                // The null check runs after the icon change but before any navigation. Uri parsing
                // and navigation errors are wrapped in the catch below.
                throw new ArgumentNullException("you must specify a sign in address");
            }

            try
            {                
                _signInBrowser.Navigate(new Uri(url));
                _signInBrowser.Show();
                _browserForm.Show();    
            }
            catch (Exception e)
            {
                throw new Exception("Error occurs when trying to access SkyDrive", e);
            }
        }

        /// <summary>
        /// After this the instance cannot sign in again, because both the browser and its form are
        /// disposed.
        /// </summary>
        public void ReleaseObjects()
        {
            _signInBrowser.Dispose();
            _browserForm.Dispose();
        }

        /// <summary>
        /// Requests the root folder resource and returns its "id" field. Returns an empty string
        /// when the status is not OK or parsing yields null. GetIdFromParent uses this when no
        /// parent is given.
        /// </summary>
        public string GetTopFolderId()
        {
            string folderId = string.Empty;
            string url = string.Format(LiveApiUrl + "me/skydrive?access_token={0}", _accessToken);
            HttpWebResponse response = null;

            try
            {
                response = HttpUtil.CreateGetHttpResponse(url);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception("Error occurs when retrieving top folder id", e);
            }

            if (response.StatusCode == HttpStatusCode.OK)
            {
                Dictionary<string, object> data = JsonParse(response);
                if (data != null)
                {
                    folderId = (string)data["id"];
                }
            }

            response.Close();
            return folderId;            
        }

        /// <summary>
        /// Posts a refresh_token grant built from the stored client id, secret, redirect URI and
        /// refresh token. On OK it replaces all three token fields, including the refresh token
        /// itself, so later refreshes use the newest one. Any other status returns false and leaves
        /// the fields untouched. Request exceptions are wrapped.
        /// </summary>
        public bool RefreshToken()
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["client_id"] = _clientId;
            postData["redirect_uri"] = _redirectUri;
            postData["client_secret"] = _clientSecret;
            postData["refresh_token"] = _refreshToken;
            postData["grant_type"] = "refresh_token";
            HttpWebResponse response = null;

            try
            {
                response = HttpUtil.CreatePostHttpResponseForToken(LiveTokenUrl, postData);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception("error occurs when refreshing access token", e);
            }

            bool result = false;
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Dictionary<string, object> data = JsonParse(response);
                if (data != null)
                {
                    _expireTime = data["expires_in"].ToString();
                    _refreshToken = (string)data["refresh_token"];
                    _accessToken = (string)data["access_token"];
                    result = true;
                }
            }

            response.Close();
            return result;
        }

        /// <summary>
        /// Returns null for an empty id or a non-OK status. Otherwise it returns the whole parsed
        /// body, whose "data" entry holds the child items that GetIdFromParent scans.
        /// </summary>
        public Dictionary<string, object> GetContentInfoFromParent(string folderId)
        {
            Dictionary<string, object> content = null;
            if (string.IsNullOrEmpty(folderId))
            {
                return null;
            }

            string url = string.Format(LiveApiUrl + "{1}/files?access_token={0}", _accessToken, folderId);
            HttpWebResponse response = null;

            try
            {
                response = HttpUtil.CreateGetHttpResponse(url);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception(string.Format("Error occurs when retrieving contents in {0}", folderId), e);
            }

            if (response.StatusCode == HttpStatusCode.OK)
            {
                content = JsonParse(response);
            }

            response.Close();
            return content;
        }

        /// <summary>
        /// An empty parentId means the root, which costs one extra request to GetTopFolderId. The
        /// children are scanned for an exact, case-sensitive name match; the first match wins, and
        /// the result is empty when nothing matches. Example: ("", "Words") resolves the root id,
        /// lists it and returns the id of the child named "Words".
        /// </summary>
        public string GetIdFromParent(string parentId, string searchName)
        {
            string id = string.Empty;

            if (string.IsNullOrEmpty(parentId))
            {
                parentId = GetTopFolderId();
            }

            var content = GetContentInfoFromParent(parentId);

            if (content != null && content.Count >= 0)
            {
                // Each child is expected to be a dictionary carrying at least "name" and "id".
                var data = content["data"] as ICollection<object>;
                foreach (var item in data)
                {
                    var dict = (Dictionary<string, object>)item;
                    var name = (string)dict["name"];
                    if (name == searchName)
                    {
                        id = (string)dict["id"];
                        break;
                    }
                }
            }

            return id;
        }        

        /// <summary>
        /// Fetches the signed-in user's profile. On OK, Data holds the parsed body; otherwise a
        /// failed ResultSet is returned and no exception is thrown.
        /// </summary>
        public ResultSet GetUserInfo()
        {
            string url = string.Format(LiveApiUrl + "me/?access_token={0}", _accessToken);
            HttpWebResponse response = null;

            try
            {
                response = HttpUtil.CreateGetHttpResponse(url);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception(string.Format("Error occurs when get {0}", "user info"), e);
            }

            ResultSet ret = null;
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Dictionary<string, object> data = JsonParse(response);
                ret = new ResultSet(true, string.Empty, data);
            }
            else
            {
                ret = new ResultSet(false, "get user info failed", null);
            }

            response.Close();
            return ret;
        }

        /// <summary>
        /// Empty arguments return a failed ResultSet without sending a request. Only 201 Created
        /// counts as success, and Data then describes the new folder.
        /// </summary>
        public ResultSet CreateFolder(string parentId, string folderName)
        {
            if (string.IsNullOrEmpty(parentId) || string.IsNullOrEmpty(folderName))
            {
                return new ResultSet(false, "invalid parameter", null);
            }

            // Unlike the other calls, this URL carries no access_token query parameter. The token
            // is passed to HttpUtil as a separate argument.
            string url = string.Format(LiveApiUrl + "{0}", parentId);
            HttpWebResponse response = null;
            try
            {
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData["name"] = folderName;

                response = HttpUtil.CreatePostHttpResponseForCreate(url, postData, _accessToken, System.Text.Encoding.UTF8);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }
                throw new Exception(string.Format("Error occurs when creating {0}", folderName), e);
            }

            ResultSet ret = null;
            if (response.StatusCode == HttpStatusCode.Created)
            {
                Dictionary<string, object> data = JsonParse(response);
                ret = new ResultSet(true, string.Empty, data);
            }
            else
            {
                ret = new ResultSet(false, "create folder failed", null);
            }

            response.Close();
            return ret;
        }

        /// <summary>
        /// Deletes the item whose id is fileId. fileName is used only in the error message.
        /// </summary>
        public bool DeleteFile(string fileId, string fileName)
        {
            // Both arguments must be non-empty, or false is returned without a request. Only 204
            // No Content counts as a successful delete.
            if (string.IsNullOrEmpty(fileId) || string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            HttpWebResponse response = null;
            try
            {
                string url = string.Format(LiveApiUrl + "{1}?access_token={0}", _accessToken, fileId);
                response = HttpUtil.CreateDeleteHttpResponse(url);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception(string.Format("Error occurs when trying to delete {0}", fileName), e);
            }

            bool success = false;
            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                success = true;
            }
            response.Close();
            return success;
        }

        /// <summary>
        /// Returns false without touching the disk when fileId is empty. The body is read fully as
        /// text (StreamReader detects a BOM and defaults to UTF-8) and written back as UTF-8 text
        /// at localPath.
        /// </summary>
        public bool DownloadFile(string fileId, string localPath)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                return false;
            }

            // The local file is removed before the request. A non-OK status therefore returns
            // false and leaves nothing at localPath rather than an old copy.
            File.Delete(localPath);
            string url = string.Format(LiveApiUrl + "{1}/content?access_token={0}", _accessToken, fileId);
            HttpWebResponse response = null;
            try
            {
                response = HttpUtil.CreateGetHttpResponse(url);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception(string.Format("Error occurs when downloading {0}", fileId), e);
            }

            bool success = false;
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    string content;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        content = reader.ReadToEnd();
                    }

                    using (StreamWriter writer = new StreamWriter(localPath))
                    {
                        writer.Write(content);
                    }
                }
                catch (Exception e)
                {
                    // A read or write failure closes the response here and is rethrown wrapped, so
                    // the close at the end is skipped on this path.
                    response.Close();

                    throw new Exception(string.Format("Error occurs when writing to {0}", localPath), e);
                }

                success = true;
            }

            response.Close();
            return success;
        }

        /// <summary>
        /// friendlyName is placed as-is as a path segment under the user's root, with no escaping.
        /// Returns that item's "id", or an empty string on a non-OK status or null parse.
        /// </summary>
        public string GetIdFromFriendlyName(string friendlyName)
        {
            string url = string.Format(LiveApiUrl + "me/skydrive/{1}?access_token={0}", _accessToken, friendlyName);
            HttpWebResponse response = null;
            try
            {
                response = HttpUtil.CreateGetHttpResponse(url);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception(string.Format("Error occurs when trying to get content of  {0}", friendlyName), e);
            }

            string fileId = string.Empty;
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Dictionary<string, object> data = JsonParse(response);
                if (data != null)
                {
                    fileId = (string)data["id"];
                }
            }

            response.Close();
            return fileId;
        }

        /// <summary>
        /// Same path scheme as GetIdFromFriendlyName, with /files appended to list that item's
        /// children. On OK, Data holds the parsed listing.
        /// </summary>
        public ResultSet GetContentsFromFriendlyName(string friendlyName)
        {
            string url = string.Format(LiveApiUrl + "me/skydrive/{1}/files?access_token={0}", _accessToken, friendlyName);
            HttpWebResponse response = null;
            try
            {
                response = HttpUtil.CreateGetHttpResponse(url);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception(string.Format("Error occurs when trying to get content of  {0}", friendlyName), e);
            }

            ResultSet ret = null;
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Dictionary<string, object> content = JsonParse(response);
                ret = new ResultSet(true, string.Empty, content);
            }
            else
            {
                ret = new ResultSet(false, "upload file failed", null);
            }

            response.Close();
            return ret;
        }

        /// <summary>
        /// Uploads by PUT to the parent's files collection under the local file's name. Example:
        /// parentId "folder.1" and filePath "C:\data\words.xml" target "folder.1/files/words.xml".
        /// Both 201 Created and 200 OK count as success.
        /// </summary>
        public ResultSet UploadFile(string parentId, string filePath)
        {
            if (string.IsNullOrEmpty(parentId) || string.IsNullOrEmpty(filePath))
            {
                return new ResultSet(false, "invalid paramter", null);
            }

            string url = string.Format(LiveApiUrl + "{1}/files/{2}?access_token={0}", _accessToken, parentId, Path.GetFileName(filePath));
            HttpWebResponse response = null;

            try
            {
                response = HttpUtil.CreatePutHttpResponseForUpload(url, filePath, Encoding.UTF8);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception(string.Format("Error occurs when trying to delete {0}", filePath), e);
            }

            ResultSet ret = null;
            if (response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.OK)
            {
                Dictionary<string, object> data = JsonParse(response);
                ret = new ResultSet(true, string.Empty, data);
            }
            else
            {
                ret = new ResultSet(false, "upload file failed", null);
            }

            response.Close();
            return ret;
        }

        /// <summary>
        /// Reads the whole body as UTF-8 and parses one top-level JSON object into a dictionary. A
        /// null response gives null. The readers are closed here, but the response itself is left
        /// open, and each caller closes it afterwards.
        /// </summary>
        private Dictionary<string, object> JsonParse(HttpWebResponse response)
        {
            if (response == null)
            {
                return null;
            }

            var responseStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(responseStream, Encoding.UTF8);
            string jsonString = reader.ReadToEnd();
            // Carriage returns are stripped before parsing, so CRLF line endings reach JsonReader
            // as bare LF.
            jsonString = jsonString.Replace("\r", string.Empty);
            StringReader stringReader = new StringReader(jsonString);
            JsonReader jsonReader = new JsonReader(stringReader);
            var result = jsonReader.ReadObjectAsDictionary();

            responseStream.Close();
            reader.Close();
            stringReader.Close();
            jsonReader.Close();
            return result;
        }

        /// <summary>
        /// Fires after each page load. A denial hides the form and reports false. A URL holding
        /// access_token or code= is treated as the redirect, and everything after its first '?' is
        /// parsed. Example: "...?code=abc&amp;lc=1033" becomes "code=abc&amp;lc=1033". With no '?',
        /// IndexOf gives -1 and Substring(0) keeps the whole URL. For
        /// "...#access_token=xyz&amp;expires_in=3600", the first key then ends in "access_token"
        /// and still matches.
        /// </summary>
        private void SignInBrowser_OnDocumentComplete(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (e.Url.ToString().Contains("access_denied"))
            {
                _browserForm.Hide();
                if (SigninComplete != null)
                {
                    SigninComplete(false);
                }

                return;
            }

            string fragementUrl = e.Url.ToString();

            if (fragementUrl.Contains("access_token") || fragementUrl.Contains("code="))
            {
                int posP = fragementUrl.IndexOf("?");
                fragementUrl = fragementUrl.Substring(posP + 1);
                ParseResponse(fragementUrl);
                _browserForm.Hide();
                if (SigninComplete != null)
                {
                    SigninComplete(true);
                }
            }
        }

        /// <summary>
        /// Splits on '&amp;' and then '=', and matches keys by substring in a fixed order:
        /// access_token, then expires_in, then code. Values are stored without URL-decoding. A code
        /// triggers the token exchange right away inside the loop, and that exchange can overwrite
        /// _accessToken and _expireTime set from earlier pairs.
        /// </summary>
        private void ParseResponse(string fragementUrl)
        {
            string[] kv;
            foreach (string s in fragementUrl.Split('&'))
            {
                kv = s.Split('=');
                if (kv[0].Contains("access_token")) {
                    _accessToken = kv[1]; // access_token
                } else if (kv[0].Contains("expires_in")) {
                    _expireTime = kv[1]; // expires_in
                } else if (kv[0].Contains("code")) {
                    _code = kv[1]; // code
                    GetAccessTokenFromCode();
                }
            }
        }

        /// <summary>
        /// Posts an authorization_code grant with the stored client id, secret and redirect URI. On
        /// OK it stores expires_in, the refresh token and the access token. It runs synchronously
        /// inside the browser event, so the UI waits for the request, and a wrapped request
        /// exception propagates out of that event handler.
        /// </summary>
        private void GetAccessTokenFromCode()
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["client_id"] = _clientId;
            postData["redirect_uri"] = _redirectUri;
            postData["client_secret"] = _clientSecret;
            postData["code"] = _code;
            postData["grant_type"] = "authorization_code";            
            HttpWebResponse response = null;

            try
            {
                response = HttpUtil.CreatePostHttpResponseForToken(LiveTokenUrl, postData);
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw new Exception("error occurs when retrieving access token", e);
            }
            
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Dictionary<string, object> data = JsonParse(response);
                if (data != null)
                {
                    _expireTime = data["expires_in"].ToString();
                    _refreshToken = (string)data["refresh_token"];
                    _accessToken = (string)data["access_token"];
                }
            }

            response.Close();
        }
    }    
}
