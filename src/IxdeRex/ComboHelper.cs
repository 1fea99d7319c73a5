/*
 * Runs a combo request from end to end. It decodes the request URL and passes the query to
 * ComboInvoker. It names the output file from a SHA-1 hash of the query. It then either redirects
 * to a file already recorded in the ASP.NET cache, or merges the files and redirects. It also
 * holds the size caps read by Combo.MergeFiles, the shared URL encoder, and the synchronous HTTP
 * fetch used for remote files.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace IxdeRex
{
    public class ComboHelper
    {
        public const bool IS_CHECK_MAX_MERGE_FILE_SIZE = true;
        /// <summary>
        /// 6144 * 1024 = 6,291,456 bytes, the cap on content bytes in one merged file.
        /// </summary>
        public const int MAX_MERGE_FILE_SIZE = 6144 * 1024; // 6MB
        public const bool IS_CHECK_MAX_SINGLE_REMOTE_FILE_SIZE = true;
        /// <summary>
        /// 6 * 1024 = 6144 bytes for each remote file; MergeFiles cuts longer downloads at a chunk
        /// boundary.
        /// </summary>
        public const int MAX_SINGLE_REMOTE_FILE_SIZE = 6 * 1024;//6KB

        /// <summary>
        /// 是否支持远程文件
        /// </summary>
        public const bool RemoteEnabled = true;
        /// <summary>
        /// A single instance shared by all requests; GenerateFileName locks on it around
        /// ComputeHash.
        /// </summary>
        private static SHA1 sha1 = new SHA1CryptoServiceProvider();

        private static IComboUrlEncoder currentUrlEncoder = null;


        /// <summary> 
        /// 自动调用合并方法
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cacheEnabled"></param>
        /// <returns></returns>
        public static bool AutoInovke(System.Web.HttpContext context, bool cacheEnabled)
        {
            if (context == null) return false;
            ComboInvoker invoker = new ComboInvoker();
            // Taking "/combo.ashx?/Scripts/a.js?/Scripts/b.js" as the decoded URL: it splits into
            // three parts, and the loop below joins every part after the first with '&', giving
            // "/Scripts/a.js&/Scripts/b.js". A URL without '?' leaves the builder empty.
            string instancePath = DecodeComboUrl(context.Request.RawUrl);
            string[] urlParameters = instancePath.Split(new char[] { '?' });

            StringBuilder builder = new StringBuilder();
            if (urlParameters != null && urlParameters.Length > 1)
            {
                int l = urlParameters.Length - 1;
                for (int i = 1; i < l; i++)
                {
                    builder.Append(urlParameters[i]).Append('&');
                }
                builder.Append(urlParameters[l]);
            }


            // Must run before Invoke, which reads the content type and file list set here; the
            // extension is empty when no known content type was found.
            string fileExtensionName = invoker.Initialize(builder.ToString());
            // The name depends only on the hash of the query plus the extension, so the same query
            // string always maps to the same output file.
            string path = context.Server.MapPath(GenerateFileName(builder.ToString()) + fileExtensionName);
            if (cacheEnabled && context.Cache != null)
            {
                // The cache key is the physical output path and the value is its content type. A
                // hit counts only if the file is still on disk, so a deleted output gets rebuilt.
                object cacheObj = context.Cache.Get(path);
                //文件存在就直接调用
                if (cacheObj != null && File.Exists(path))
                {
                    string contentType = cacheObj as string;
                    if (!string.IsNullOrWhiteSpace(contentType))
                    {
                        RedirectPath(path);
                        return true;
                    }

                }
            }

            // Null for content types other than JavaScript and CSS; in that case nothing is
            // written or redirected, but true is still returned.
            Combo combo = invoker.Invoke();

            //输出合并的文件
            if (combo != null)
            {
                string writePath = combo.MergeFiles(path,fileExtensionName);
                if (cacheEnabled && context.Cache != null)
                {
                    // DateTime.MaxValue and TimeSpan.Zero give no absolute or sliding expiry; Add
                    // leaves an existing entry for the same key in place.
                    context.Cache.Add(writePath,combo.ContentType, null,
                        DateTime.MaxValue, TimeSpan.Zero,
                        System.Web.Caching.CacheItemPriority.Normal, null);
                }

                RedirectPath(writePath);
            }

            return true;

        }

        public static void RedirectPath(string serverPath)
        {
            string rePath = string.Empty;
            if (System.Web.HttpContext.Current != null)
            {
                // The physical base path is cut from the front of the output path to form the
                // redirect target. For example, with base "C:\site\", the path
                // "C:\site\Scripts\AutoCreated\X.js" becomes "Scripts\AutoCreated\X.js". If the
                // base is not found, the redirect target stays empty.
                string basePath = System.Web.HttpContext.Current.Server.MapPath(string.Empty);
                if (serverPath.IndexOf(basePath) != -1)
                {
                    rePath = serverPath.Substring(basePath.Length);
                }

                System.Web.HttpContext.Current.Response.Redirect(rePath);
            }
        }

        /// <summary>
        /// 创建用于去重的文件列表
        /// </summary>
        /// <returns></returns>
        internal static IEqualityComparerList<ComboFile> CreateEqualityComparerList()
        {
            return new ComboFileEqualityComparerList();
        }

        /// <summary>
        /// 生成合并后的文件名
        /// </summary>
        /// <returns></returns>
        public static string GenerateFileName(string queryString)
        {
            string fileName = string.Empty;
            // The bytes depend on Encoding.Default, the system's default code page.
            byte[] strBytes = Encoding.Default.GetBytes(queryString);
            byte[] hashBytes;
            lock (sha1)
            {
                hashBytes = sha1.ComputeHash(strBytes);
            }
            // BitConverter.ToString renders the 20-byte SHA-1 digest as hex pairs joined by
            // hyphens, such as "0A-1B-...", 59 characters in all.
            fileName = BitConverter.ToString(hashBytes);
            // The caller appends the extension, giving a result such as
            // "/Scripts/AutoCreated/<hash>ixderex-auto-gen.js".
            return "/Scripts/AutoCreated/" + fileName + "ixderex-auto-gen";
        }

        private static IComboUrlEncoder GetCurrentUrlEncoder()
        {
            // Created on first use and kept for later calls.
            if(currentUrlEncoder == null)
                currentUrlEncoder = new DefaultComboUrlEncoder();
            return currentUrlEncoder;
        }

        public static string EncodeComboUrl(string httpHandler,string paras)
        {
            // Produces "handler?encoded", the form that AutoInovke splits on '?' after decoding.
            return httpHandler +"?"+ GetCurrentUrlEncoder().EncodeComboUrl(paras);
        }

        public static string DecodeComboUrl(string url)
        {
            return GetCurrentUrlEncoder().DecodeComboUrl(url);
        }

        #region 远程文件

        /// <summary>
        /// 获取远程文件
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static void GetRemoteResourceContent(ref StringBuilder builder, string url)
        {
            Stream stream = null;
            System.Text.Encoding encoding = null;

            // On success, the response stream is read to its end with the response's encoding.
            if (GetRemoteResourceStream(out stream, out encoding, url))
            {
                StreamReader reader = new StreamReader(stream, encoding);
                builder.Append(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// 获取Stream
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool GetRemoteResourceStream(out Stream responseStream, out System.Text.Encoding responseEncoding, string url)
        {
            return GetRemoteResourceStreamSync(url, out responseStream, out responseEncoding);
        }


        private static bool GetRemoteResourceStreamSync(string url, out Stream responseStream, out System.Text.Encoding responseEncoding)
        {
            bool result = false;

            // Both outputs are reset first, so a failure leaves both null.
            responseStream = null;
            responseEncoding = null;
            try
            {
                // A URL whose scheme doesn't yield an HttpWebRequest skips the request, and the
                // method returns false.
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;

                if (webRequest != null)
                {
                    webRequest.Method = "GET";
                    webRequest.ProtocolVersion = HttpVersion.Version11;
                    webRequest.ContentType = null;

                    // GetResponse throws WebException for failed connections and error status
                    // codes; the catch below turns that into a false result.
                    HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse;

                    if (webResponse != null)
                    {
                        responseStream = webResponse.GetResponseStream();

                        responseEncoding = System.Text.Encoding.UTF8;
                        // The response charset, when present and known, replaces UTF-8; an unknown
                        // name makes GetEncoding throw, and the value falls back to UTF-8.
                        if (!string.IsNullOrEmpty(webResponse.CharacterSet))
                        {
                            try
                            {
                                responseEncoding = System.Text.Encoding.GetEncoding(webResponse.CharacterSet);
                            }
                            catch
                            {
                                responseEncoding = System.Text.Encoding.UTF8;
                            }
                        }
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                //ignore;
            }
            return result;
        }

        private static bool GetRemoteResourceStreamAsync(string url, out Stream responseStream, out System.Text.Encoding responseEncoding)
        {
            // Always throws NotSupportedException; remote fetching goes through the synchronous
            // variant.
            throw new NotSupportedException("http://msdn.microsoft.com/zh-cn/library/system.net.httpwebrequest.begingetresponse.aspx");
        }

        #endregion
    }
}
