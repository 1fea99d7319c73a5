/*
 * Wraps one requested path, which is either a remote http or https URL or a site-relative path
 * mapped to a physical file through the current HTTP context. Whether it is remote, and its mapped
 * physical path, are worked out on first access and cached. Remote entries report both existing
 * and safe. A local entry's IsSafe flag must be set by SetSafe before IsSafe is read. GetStream
 * and GetContent return the data, passing remote fetches to ComboHelper.
 */
using System;
using System.Text;
using System.IO;

namespace IxdeRex
{
    /// <summary>
    /// 表示一个文件
    /// </summary>
    public class ComboFile
    {
        private string _path = null;

        /// <summary>
        /// 相对路径
        /// </summary>
        public string Path
        {
            get { return _path; }
        }

        private string _serverPath = null;

        /// <summary>
        /// 物理路径
        /// </summary>
        internal string ServerPath
        {
            get
            {
                if (!IsRemote)
                {
                    // Mapping needs both a non-blank path and a current HTTP context; without a
                    // context the value stays null and mapping is tried again on the next read.
                    if (string.IsNullOrWhiteSpace(_serverPath) 
                        && (!string.IsNullOrWhiteSpace(_path) && System.Web.HttpContext.Current != null))
                    {
                        _serverPath 
                            = System.Web.HttpContext.Current.Server.MapPath(_path);
                    }
                    return _serverPath;
                }
                else
                {
                    // Remote entries have no physical path.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool IsExist
        {
            get 
            {
                if (IsRemote)
                {
                    return true;
                }
                else 
                {
                    // A null ServerPath makes File.Exists return false instead of throwing.
                    return File.Exists(ServerPath);
                }
            }
        }

        private bool? _isSafe = null;

        /// <summary>
        /// 是否是安全的
        /// </summary>
        public bool IsSafe
        {
            get 
            {
                if (IsRemote)
                {
                    return true;
                }
                else if(_isSafe.HasValue)
                {
                    return _isSafe.Value;
                }
                else
                {
                    // An unset flag on a local entry is an error rather than a default; Combo
                    // subclasses set it in FilterFilePath during construction.
                    throw new NotSupportedException("You can't invoke the Propery without set it!");
                }
            }
        }

        /// <summary>
        /// 设置是否是安全的
        /// </summary>
        /// <param name="value"></param>
        internal void SetSafe(bool value)
        {
            _isSafe = value;
        }


        private bool? _isRemote = null;

        /// <summary>
        /// 是否是远程资源
        /// </summary>
        internal bool IsRemote
        {
            get
            {
                if (!_isRemote.HasValue)
                {
                    if (_path.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                        || _path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        _isRemote = true;
                    }
                    else
                    {
                        _isRemote = false;
                    }
                }

                return _isRemote.Value;
            }
        }

        /// <summary>
        /// 获取本地文件内容
        /// </summary>
        /// <returns></returns>
        internal string GetContent() 
        {
            StringBuilder builder = new StringBuilder();
            if (IsRemote)
            {
                // When the fetch fails, the builder stays empty and an empty string is returned.
                ComboHelper.GetRemoteResourceContent(ref builder, _path);
            }
            else
            {
                if (IsExist)
                {
                    // A missing local file falls through to the empty builder and yields an empty
                    // string.
                    return File.ReadAllText(ServerPath);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// 获取内容流
        /// </summary>
        /// <returns></returns>
        internal Stream GetStream(out Encoding encoding)
        {
            Stream stream = null;
            // UTF-8 is the default for local files; for remote files the helper overwrites it and
            // leaves null when the fetch fails.
            encoding = Encoding.UTF8;
            if (IsRemote)
            {
                ComboHelper.GetRemoteResourceStream(out stream, out encoding, _path);
            }
            else 
            {
                if (IsExist)
                {
                    // The caller owns the returned stream and must close it; null means the file
                    // is missing or the fetch failed.
                    stream = File.OpenRead(ServerPath);
                }
            }

            return stream;
        }

        /// <param name="path">相对路径</param>
        public ComboFile(string path) 
        {
            _path = path;
        }

        /// <summary>
        /// 输出路径相对路径
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return _path;
        }
    }
}
