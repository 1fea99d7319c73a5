/*
 * Turns a combo query string into a file list and a content type, then builds the matching Combo.
 * Initialize must be called first. It parses the query into the private fields, logs each path
 * with its existence and physical path, and returns the output extension. Invoke then reads those
 * fields to pick a JavaScript or CSS combo. IgnoreCaseDictionary lowercases every key on the way
 * in; it holds the parsed parameters and also backs the repeat check during merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxdeRex
{
    public class ComboInvoker
    {
        /// <summary>
        /// 初始化资源
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns>
        /// 返回为拓展名
        /// </returns>
        public string Initialize(string queryString) 
        {
            // The out parameters write straight into the fields; the returned list is the same
            // object and is ignored.
            AnalyseQueryString(queryString, out _filePaths, out _contentType, out _paras);
            if (_filePaths != null)
            {
                for (int i = 0, l = _filePaths.Count; i < l; i++)
                {
                    _logger.AppendFormat("path{0} = {1}\n", i, _filePaths[i]);
                    // Reading ServerPath maps each local path through the current HTTP context and
                    // caches the result on the ComboFile.
                    _logger.AppendFormat("({0})ServerPath{1} = {2}\n", _filePaths[i].IsExist,i, _filePaths[i].ServerPath);
                }
            }
            if (!string.IsNullOrWhiteSpace(_contentType)) 
            {
                _logger.AppendFormat("contentType = {0}\n",_contentType);
            }

            // Empty when no content type was found or it is not one of the two known types.
            return KnownTypesHelper.GetExtensionName(_contentType);
        }

        public Combo Invoke()
        {
            Combo combo = null;
            // The comparison is exact and case-sensitive against "application/x-javascript" and
            // "text/css"; any other value, null included, leaves combo null. _filePaths is read
            // only on a match, so a blank query never reaches ToArray.
            if (_contentType == KnownTypesHelper.GetContentType(KnownTypes.JavaScript))
                combo = new JavaScriptCombo(_filePaths.ToArray());
            else if (_contentType == KnownTypesHelper.GetContentType(KnownTypes.Stylesheet))
                combo = new CssCombo(_filePaths.ToArray());

            return combo;
        }

        /// <summary>
        /// 解析路径
        /// </summary>
        /// <param name="queryString">类似xxx?param1=value1&param2=value2</param>
        /// <returns></returns>
        private IList<ComboFile> AnalyseQueryString(string queryString, out IList<ComboFile> filePaths, out string contentType, out IDictionary<string, string> paras)
        {
            filePaths = null;
            contentType = null;
            paras = null;

            // A blank query leaves all three outputs null, and both Initialize and Invoke handle
            // that.
            if (string.IsNullOrWhiteSpace(queryString))
            {
                return filePaths;
            }

            filePaths = new List<ComboFile>();
            paras = new IgnoreCaseDictionary();
            //文件参扩展名名 类似.css或.js
            string[] originParas = queryString.Split(new char[] { '&' });
            for (int i = 0; i < originParas.Length; i++)
            {
                int equalsSignAt = originParas[i].IndexOf('=');
                // Only parts that contain '=' become parameters, split at the first '='. Keys are
                // stored lowercased, so a repeated key in any letter case makes Add throw.
                if (equalsSignAt != -1)
                {
                    string key = originParas[i].Substring(0, equalsSignAt);
                    paras.Add(key, originParas[i].Substring(equalsSignAt + 1));
                }
            }
            KnownTypes knownType = KnownTypes.Unknown;
            // An explicit contentType parameter takes precedence over guessing from extensions;
            // its value is kept as given, even when it is unknown.
            if (paras.ContainsKey("contentType"))
            {
                contentType = paras["contentType"];
                knownType = KnownTypesHelper.GetKnownTypes(contentType);
                // Checks that some raw part begins with "contentType=" ignoring case; contentType
                // is never null in this branch, so the check amounts to that prefix being present.
                System.Diagnostics.Debug.Assert(originParas.Contains("contentType=", new ContentTypeEqualityComparer())
                    == (contentType != null), "Not match the right contentType");
            }
            else
            {
                // For guessing, the text after each part's last '.' is tried, and the last known
                // extension wins; for example, "/Scripts/a.js&/Styles/b.css" ends as Stylesheet
                // with "text/css".
                for (int i = 0; i < originParas.Length; i++)
                {
                    int lastPoint = originParas[i].LastIndexOf('.');
                    if (-1 != lastPoint)
                    {
                        string extension = originParas[i].Substring(lastPoint + 1);
                        KnownTypes kt = KnownTypesHelper.Convert(extension);
                        if (kt != KnownTypes.Unknown)
                        {
                            knownType = kt;
                            contentType = KnownTypesHelper.GetContentType(kt);
                        }
                    }
                }
            }


            // Keeps parts that end in ".js" or ".css" to match the type, ignoring case and outer
            // spaces. For Unknown, every part is kept, key=value parts included. Example: with the
            // Stylesheet type, "/Scripts/a.js&/Styles/b.css" keeps only "/Styles/b.css".
            for (int i = 0; i < originParas.Length; i++)
            {
                if (KnownTypesHelper.GetKnownFileNameEqualityComparer(knownType).Invoke(originParas[i]))
                    filePaths.Add(new ComboFile(originParas[i]));
            }

            return filePaths;
        }



        /// <summary>
        /// 解码得到请求的文件类型
        /// </summary>
        /// <param name="contentTypeRawWords"></param>
        /// <returns></returns>
        private string DecodeContentType(string contentTypeRawWords)
        {
            // Null or whitespace becomes empty; any other value is returned unchanged.
            if (string.IsNullOrWhiteSpace(contentTypeRawWords))
                contentTypeRawWords = string.Empty;

            return contentTypeRawWords;
        }

        public string Log
        {
            get { return _logger.ToString(); }
        }

        #region 私有的

        /// <summary>
        /// Set by Initialize and read by Invoke; null until a non-blank query has been parsed.
        /// </summary>
        private IList<ComboFile> _filePaths = null;
        private string _contentType = null;
        private IDictionary<string, string> _paras = null;
        private StringBuilder _logger = new StringBuilder();

        #endregion
    }

    /// <summary>
    /// A string map that ignores case by lowercasing each key with the current culture before it
    /// reaches the inner dictionary. As a result, Keys and enumeration return lowercased keys, and
    /// a null key throws from ToLower.
    /// </summary>
    internal class IgnoreCaseDictionary : IDictionary<string, string>
    {
        Dictionary<string, string> _instance = new Dictionary<string, string>();

        private string GetStandardItem(string key) 
        {
            return key.ToLower();
        }

        #region IDictionary<string,string> 成员

        public void Add(string key, string value)
        {
            _instance.Add(GetStandardItem(key), value);
        }

        public bool ContainsKey(string key)
        {
            return _instance.ContainsKey(GetStandardItem(key));
        }

        public ICollection<string> Keys
        {
            get { return _instance.Keys; }
        }

        public bool Remove(string key)
        {
            return _instance.Remove(GetStandardItem(key));
        }

        public bool TryGetValue(string key, out string value)
        {
            return _instance.TryGetValue(GetStandardItem(key), out value);
        }

        public ICollection<string> Values
        {
            get { return _instance.Values; }
        }

        public string this[string key]
        {
            get
            {
                return _instance[GetStandardItem(key)];
            }
            set
            {
                _instance[GetStandardItem(key)] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,string>> 成员

        public void Add(KeyValuePair<string, string> item)
        {
            _instance.Add(GetStandardItem(item.Key), item.Value);
        }

        public void Clear()
        {
            _instance.Clear();
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            // Matches on both the lowercased key and the value.
            KeyValuePair<string, string> tempItem
                = new KeyValuePair<string, string>(GetStandardItem(item.Key), item.Value);
            return _instance.Contains(tempItem);
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            IDictionary<string, string> dic = _instance;
            if (dic != null)
            {
                dic.CopyTo(array, arrayIndex);
            }
        }

        public int Count
        {
            get { return _instance.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            // Removes by key alone; the pair's value is not compared.
            return _instance.Remove(GetStandardItem(item.Key));
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,string>> 成员

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _instance.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _instance.GetEnumerator();
        }

        #endregion
    }
}
