/*
 * Builds one output file by joining the bytes of a list of local and remote files, as the base for
 * the script and stylesheet variants. The constructor stores the list and at once calls the
 * virtual FilterFilePath. The override sets each local file's IsSafe flag and returns the count
 * kept in UnsafePathCount. MergeFiles then relies on those flags. It skips repeated paths, copies
 * each file in 2048-byte chunks followed by a CRLF, and enforces a per-remote-file cap and a total
 * cap taken from ComboHelper.
 */
using System;
using System.IO;
using System.Text;

namespace IxdeRex
{
    /// <summary>
    /// 抽象的合并操作类
    /// </summary>
    public abstract class Combo
    {
        protected string _standardContentTypeString = string.Empty;

        /// <summary>
        /// When no value is set (null or empty), reading stores and returns the JavaScript type, so
        /// the getter never yields null or an empty string.
        /// </summary>
        public string ContentType
        {
            get
            {
                if (string.IsNullOrEmpty(_standardContentTypeString))
                {
                    _standardContentTypeString = "application/x-javascript";
                }
                return _standardContentTypeString;
            }

            set
            {
                _standardContentTypeString = value;
            }
        }

        private ComboFile[] _files = null;

        protected ComboFile[] Files
        {
            get { return _files; }
        }

        /// <summary>
        /// Fixed at construction from FilterFilePath's return value; later changes to the files'
        /// flags don't update it.
        /// </summary>
        private int _unsafePathCount =0;

        public Combo(ComboFile[] filePaths)
        {
            // Must be assigned before FilterFilePath runs, because overrides read Files to flag
            // each entry.
            _files = filePaths;

            // This virtual call comes from the base constructor, so the subclass override runs
            // before the subclass's own constructor body and may depend only on Files.
            _unsafePathCount = FilterFilePath();
        }


        /// <summary>
        /// 合并文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="generateExtension">生成的拓展名，包括"."</param>
        /// <returns></returns>
        public string MergeFiles(string path, string generateExtension)
        {
            //默认情况下生成在/Scripts/AutoCreated/merge-by-ixderex.js或则css文件中
            if (string.IsNullOrWhiteSpace(path))
            {
                // The default location is resolved only when a current HTTP context exists;
                // otherwise the blank path is kept.
                if (System.Web.HttpContext.Current != null)
                {
                    path = System.Web.HttpContext.Current
                        .Server.MapPath("/Scripts/AutoCreated/merge-by-ixderex"
                        + generateExtension);
                }
            }
            //删除文件
            if (File.Exists(path))
                File.Delete(path);


            // Holds the paths already merged in this call, compared case-insensitively, so a file
            // listed twice is written once; it is disposed when merging ends or returns early.
            using (IEqualityComparerList<ComboFile> equalityComparerList = ComboHelper.CreateEqualityComparerList())
            {

                FileStream fileStream = null;
                // Written after each file that is handled without an exception; these bytes don't
                // count toward either size limit.
                byte[] fileSplitBytes = Encoding.UTF8.GetBytes("\r\n");
                //一共读取过的字节数
                int totalReadCount = 0;
                //当前远程文件读取过的字节数
                int totalRemoteReadCount = 0;
                foreach (var originFile in _files)
                {
                    // Contains must come before Add, because the underlying dictionary's Add
                    // throws on a key that is already present.
                    if (equalityComparerList.Contains(originFile)) continue;
                    equalityComparerList.Add(originFile);

                    // The output is created on the first non-repeated file, so an empty list
                    // creates no file and only the path is returned.
                    if (fileStream == null)
                    {
                        fileStream = File.Create(path);
                    }
                    Stream readStream = null;

                    try
                    {
                        Encoding encoding = null;
                        if (originFile.IsRemote)
                        {
                            readStream = originFile.GetStream(out encoding);
                            // Reset for each remote file, so the per-file cap applies to each
                            // download on its own.
                            totalRemoteReadCount = 0;
                            if (readStream != null)
                            {
                                //读取远程内容
                                byte[] readBytes = new byte[2048];
                                int singleReadCount = 0;

                                // Read returns 0 at the end of the stream; each pass handles up to
                                // 2048 bytes.
                                while ((singleReadCount = readStream.Read(readBytes, 0, readBytes.Length)) != 0)
                                {
                                    totalRemoteReadCount += singleReadCount;
                                    //远程单个的不能大于6k
                                    if (ComboHelper.IS_CHECK_MAX_SINGLE_REMOTE_FILE_SIZE
                                        && totalRemoteReadCount > ComboHelper.MAX_SINGLE_REMOTE_FILE_SIZE)
                                    {
                                        // A chunk that would push this file past
                                        // MAX_SINGLE_REMOTE_FILE_SIZE is dropped and reading of
                                        // this file stops, while earlier chunks stay written.
                                        // Example with full 2048-byte reads of a 7000-byte file:
                                        // totals 2048, 4096 and 6144 pass (6144 is not over), then
                                        // 856 more gives 7000 > 6144, so 6144 bytes are kept.
                                        totalRemoteReadCount -= singleReadCount;
                                        break;
                                    }

                                    // Counted only after the per-file check passes, so dropped
                                    // chunks don't use up the total budget.
                                    totalReadCount += singleReadCount;
                                    //超过6M
                                    if (ComboHelper.IS_CHECK_MAX_MERGE_FILE_SIZE
                                        && (totalReadCount > ComboHelper.MAX_MERGE_FILE_SIZE))
                                    {
                                        // Going over the total cap ends the whole merge. The
                                        // output is closed without a trailing separator and later
                                        // files are skipped. The finally block still closes the
                                        // input, and the using block still disposes the list of
                                        // seen paths.
                                        totalReadCount -= singleReadCount;
                                        fileStream.Close();
                                        return path;
                                    }
                                    fileStream.Write(readBytes, 0, singleReadCount);
                                }
                            }
                        }
                        else
                        {
                            //只读取安全的目录下的文件
                            if (originFile.IsSafe && originFile.IsExist)
                            {
                                // Only files whose IsSafe flag is true and that exist on disk are
                                // read. IsSafe throws on a local file whose flag was never set.
                                // The catch below absorbs that, so such a file adds nothing, not
                                // even the separator.
                                readStream = originFile.GetStream(out encoding);

                                // Local GetStream returns a stream from File.OpenRead, or null for
                                // a missing file, so this test also skips the null case.
                                if (readStream is FileStream)
                                {
                                    byte[] readBytes = new byte[2048];
                                    int singleReadCount = 0;

                                    while ((singleReadCount = readStream.Read(readBytes, 0, readBytes.Length)) != 0)
                                    {
                                        totalReadCount += singleReadCount;
                                        //超过6M
                                        if (ComboHelper.IS_CHECK_MAX_MERGE_FILE_SIZE
                                            && (totalReadCount > ComboHelper.MAX_MERGE_FILE_SIZE))
                                        {
                                            totalReadCount -= singleReadCount;
                                            fileStream.Close();
                                            return path;
                                        }
                                        fileStream.Write(readBytes, 0, singleReadCount);
                                    }
                                }
                            }
                        }

                        // Also reached when nothing was read (an unflagged or missing local file,
                        // or a failed remote fetch), in which case only the CRLF is added.
                        fileStream.Write(fileSplitBytes, 0, fileSplitBytes.Length);
                    }
                    catch (Exception ex) { }
                    finally
                    {
                        // Runs on every exit, including the early returns, so each input stream is
                        // closed.
                        if (readStream != null)
                            readStream.Close();
                    }
                }

                // Stays null only when there were no files to merge.
                if (fileStream != null)
                    fileStream.Close();
            }

            return path;
        }

        /// <summary>
        /// 检查文件列表
        /// </summary>
        /// <returns></returns>
        public virtual int FilterFilePath()
        {
            // The base rule flags nothing and reports zero. Overrides call it first and add their
            // own count. In a Combo without an override, every local file's IsSafe getter would
            // throw during MergeFiles.
            int invalidCount = 0;
            return invalidCount;
        }

        /// <summary>
        /// 不安全的路径数量
        /// </summary>
        public int UnsafePathCount
        {
            get
            {
                return _unsafePathCount;
            }
        }
    }
}
