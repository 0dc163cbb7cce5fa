using System;
using System.Text;
using System.Net;
using System.IO;
using System.Collections.Generic;

namespace FMRadio.Core
{
    /// <summary>
    /// HttpDownload, HttpGet and HttpPost report every failure as false or "" instead of throwing,
    /// so callers cannot tell an error from an empty response.
    /// </summary>
    public class HttpUtil
    {
        /// <summary>
        /// 异步下载回调
        /// </summary>
        /// <param name="bSuccess">下载成功</param>
        public delegate void AsyncHttpDownloadCallback(bool bSuccess);

        /// <summary>
        /// 异步下载过程委托申明
        /// </summary>
        /// <param name="url">资源链接</param>
        /// <param name="filePath">存储路径</param>
        /// <param name="callback">回调方法</param>
        public delegate void AsyncHttpDownloadDelegate(string url, string filePath, AsyncHttpDownloadCallback callback);

        /// <summary>
        /// 编码类型
        /// </summary>
        public enum EncodingType
        {
            /// <summary>
            /// UTF-8
            /// </summary>
            UTF8
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="url">下载地址</param>
        /// <param name="filePath">文件路径</param>
        public static bool HttpDownload(string url, string filePath)
        {
            try
            {
                if (url == null)
                {
                    throw new ArgumentNullException("url can not be null");
                }
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                using (Stream stream = response.GetResponseStream())
                {
                    // Creates missing parent folders, so the first download into a new album folder
                    // succeeds; a bare file name has no folder to create.
                    if (Path.GetDirectoryName(filePath) != "" && !Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }
                    //fs为获得的文件的数据流
                    using (Stream fs = File.Create(filePath))
                    {
                        //buffer为读出来的数据
                        byte[] buffer = new byte[1024];
                        int i;
                        //把buffer写入文件数据流
                        while ((i = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fs.Write(buffer, 0, i);
                        }
                        //关闭输入输出
                        fs.Close();
                        stream.Close();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 异步下载
        /// </summary>
        /// <param name="url">资源链接</param>
        /// <param name="filePath">存储路径</param>
        /// <param name="callback">回调方法</param>
        public static void AsyncHttpDownload(string url, string filePath, AsyncHttpDownloadCallback callback = null)
        {
            // Delegate BeginInvoke runs AsyncHttpDownloadDo on a thread-pool thread. The delegate
            // is passed as state so AsyncHttpDownloadDone can call EndInvoke. callback runs on
            // that worker thread, not the UI thread.
            AsyncHttpDownloadDelegate dlg = new AsyncHttpDownloadDelegate(AsyncHttpDownloadDo);
            dlg.BeginInvoke(url, filePath, callback, new AsyncCallback(AsyncHttpDownloadDone), dlg);
        }

        /// <summary>
        /// 异步下载执行过程
        /// </summary>
        /// <param name="url">资源链接</param>
        /// <param name="filePath">存储路径</param>
        /// <param name="callback">回调方法</param>
        private static void AsyncHttpDownloadDo(string url, string filePath, AsyncHttpDownloadCallback callback)
        {
            // Downloads into a .tmp file first, so a failed download leaves any existing file at
            // filePath untouched.
            bool bSuccess = HttpDownload(url, filePath + ".tmp");

            if (bSuccess)
            {
                // File.Delete does nothing when the file is absent, and File.Move would throw if
                // the target still existed. A target that can't be replaced fails the download.
                try
                {
                    File.Delete(filePath);
                    File.Move(filePath + ".tmp", filePath);
                }
                catch (Exception)
                {
                    bSuccess = false;
                }
            }

            if (callback != null)
            {
                callback(bSuccess);
            }
        }

        /// <summary>
        /// 异步下载结束过程
        /// </summary>
        /// <param name="ar">输出结果</param>
        private static void AsyncHttpDownloadDone(IAsyncResult ar)
        {
            AsyncHttpDownloadDelegate dlg = ar.AsyncState as AsyncHttpDownloadDelegate;
            // EndInvoke completes the BeginInvoke call and rethrows here any exception from
            // AsyncHttpDownloadDo, such as one from the callback.
            dlg.EndInvoke(ar);
        }

        /// <summary>
        /// GET 请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="encoding">请求头编码</param>
        /// <returns></returns>
        public static string HttpGet(string url, string encoding = "utf-8")
        {
            // encoding decodes the response body. An unknown name makes GetEncoding throw, which
            // also ends in "".
            try
            {
                if (url == null)
                {
                    throw new ArgumentNullException("url can not be null");
                }
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                string resultstr = "";

                // GetResponse throws on HTTP error statuses, so those also return "".
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                if (response != null)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding)))
                    {
                        resultstr = reader.ReadToEnd();
                    }

                    response.Close();
                }

                return resultstr;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// POST 请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="content">xml内容</param>
        /// <param name="headers">请求头部</param>
        /// <param name="encoding">请求头编码</param>
        /// <returns></returns>
        public static string HttpPost(string url, string content, Dictionary<string, string> headers = null, string encoding = "utf-8")
        {
            try
            {
                if (url == null)
                {
                    throw new ArgumentNullException("url can not be null");
                }
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                // The body is sent without waiting for a 100-Continue reply. The setting lives on
                // the shared ServicePoint, so it also applies to later requests to the same host.
                request.ServicePoint.Expect100Continue = false;
                // The current Windows user's credentials go to both the server and the system
                // proxy.
                request.UseDefaultCredentials = true;
                request.Proxy = WebRequest.GetSystemWebProxy();
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;

                request.Method = "POST";
                request.ContentType = "text/xml; charset=UTF-8";
                request.Accept = "text/xml";
                request.UserAgent = string.Empty;

                if (headers != null)
                {
                    foreach (string name in headers.Keys)
                    {
                        // Name comes before value, so a name X-Id with value 42 becomes "X-Id:42".
                        // Restricted headers make Add throw, and the call returns "".
                        request.Headers.Add(string.Format("{1}:{0}", headers[name], name));
                    }
                }

                // With no content the request stream is never opened, and the POST is sent without
                // a body.
                if (!String.IsNullOrEmpty(content))
                {
                    using (Stream reqStream = request.GetRequestStream())
                    {
                        byte[] aryData = System.Text.Encoding.UTF8.GetBytes(content);
                        reqStream.Write(aryData, 0, aryData.Length);
                    }
                }

                string resultstr = "";

                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                if (response != null)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding)))
                    {
                        resultstr = reader.ReadToEnd();
                    }

                    response.Close();
                }

                return resultstr;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// GET request. The response comes back for an error status too, so the caller reads
        /// StatusCode; only a failure with no response throws.
        /// </summary>
        /// <param name="url">request address</param>
        /// <returns></returns>
        public static HttpWebResponse CreateGetHttpResponse(string url)
        {
            return SendHttpRequest(url, "GET", null, null, null);
        }

        /// <summary>
        /// DELETE request, answered as CreateGetHttpResponse is.
        /// </summary>
        /// <param name="url">request address</param>
        /// <returns></returns>
        public static HttpWebResponse CreateDeleteHttpResponse(string url)
        {
            return SendHttpRequest(url, "DELETE", null, null, null);
        }

        /// <summary>
        /// POST to a token endpoint, with the parameters as a form-urlencoded body.
        /// </summary>
        /// <param name="url">request address</param>
        /// <param name="parameters">form fields</param>
        /// <returns></returns>
        public static HttpWebResponse CreatePostHttpResponseForToken(string url, IDictionary<string, string> parameters)
        {
            List<string> fields = new List<string>();
            foreach (KeyValuePair<string, string> p in parameters)
            {
                fields.Add(Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? ""));
            }
            return SendHttpRequest(url, "POST", "application/x-www-form-urlencoded", Encoding.ASCII.GetBytes(string.Join("&", fields)), null);
        }

        /// <summary>
        /// POST that creates an item: the parameters go as a JSON object, the token as a Bearer
        /// authorization.
        /// </summary>
        /// <param name="url">request address</param>
        /// <param name="parameters">JSON members</param>
        /// <param name="accessToken">access token</param>
        /// <param name="encoding">body encoding</param>
        /// <returns></returns>
        public static HttpWebResponse CreatePostHttpResponseForCreate(string url, IDictionary<string, string> parameters, string accessToken, Encoding encoding)
        {
            string json = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(parameters);
            return SendHttpRequest(url, "POST", "application/json", encoding.GetBytes(json), accessToken);
        }

        /// <summary>
        /// PUT that uploads a file: its text, in the given encoding, is the body.
        /// </summary>
        /// <param name="url">request address</param>
        /// <param name="filePath">file to upload</param>
        /// <param name="encoding">body encoding</param>
        /// <returns></returns>
        public static HttpWebResponse CreatePutHttpResponseForUpload(string url, string filePath, Encoding encoding)
        {
            return SendHttpRequest(url, "PUT", null, encoding.GetBytes(File.ReadAllText(filePath)), null);
        }

        private static HttpWebResponse SendHttpRequest(string url, string method, string contentType, byte[] body, string accessToken)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = method;
            request.ContentType = contentType;
            if (accessToken != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
            }
            // Without a body the request stream is never opened.
            if (body != null)
            {
                request.ContentLength = body.Length;
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(body, 0, body.Length);
                }
            }
            try
            {
                return request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                // An error status still carries a response, which the caller reads.
                if (e.Response == null)
                {
                    throw;
                }
                return e.Response as HttpWebResponse;
            }
        }
    }
}
