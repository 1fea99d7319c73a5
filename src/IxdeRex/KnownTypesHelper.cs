/*
 * Maps between file extensions, content-type strings, output extensions and file-name filters for
 * the two supported kinds, JavaScript and stylesheets, with Unknown for anything else.
 * ComboInvoker uses it to infer the type from a query, filter file paths and choose the output
 * extension.
 */
using System;
using System.Web;

namespace IxdeRex
{
    /// <summary>
    /// 已知类型
    /// </summary>
    internal enum KnownTypes
    {
        JavaScript,Stylesheet,Unknown
    }

    internal class KnownTypesHelper
    {
        /// <summary>
        /// css js
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        internal static KnownTypes Convert(string extension)
        {
            // Trimmed and lowercased, so " JS" and "Css" both match; a null extension throws here.
            extension = extension.ToLower().Trim();

            if (extension == "css")
                return KnownTypes.Stylesheet;
            else if (extension == "js")
                return KnownTypes.JavaScript;
            else
                return KnownTypes.Unknown;
        }
 
            /// <summary>
        /// 获取contet-type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal static string GetContentType(KnownTypes type)
        {
            // Unknown falls back to the JavaScript type, the same default as Combo.ContentType.
            string contentTypeString = "application/x-javascript";

            switch (type)
            {
                case KnownTypes.JavaScript:
                    contentTypeString = "application/x-javascript";
                    break;
                case KnownTypes.Stylesheet:
                    contentTypeString = "text/css";
                    break;
            }

            return contentTypeString;
        }

        /// <summary>
        /// 获取拓展名
        /// </summary>
        /// <param name="type"></param>
        /// <returns>.js</returns>
        internal static string GetExtensionName(KnownTypes type)
        {
            // Unknown yields ".css" here, but the string overload never passes Unknown.
            string extensionName = ".css";

            switch (type)
            {
                case KnownTypes.JavaScript:
                    extensionName = ".js";
                    break;
                case KnownTypes.Stylesheet:
                    extensionName = ".css";
                    break;
            }

            return extensionName;
        }

        /// <summary>
        /// 获取拓展名
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns>.js</returns>
        internal static string GetExtensionName(string contentType)
        {
            // A blank or unrecognized content type gives an empty extension.
            if (string.IsNullOrWhiteSpace(contentType))
                return string.Empty;
            contentType = contentType.ToLower();
            KnownTypes knownType = GetKnownTypes(contentType);
            if (knownType != KnownTypes.Unknown)
            {
                return GetExtensionName(knownType);
            }
            else
                return string.Empty;

        }


        /// <summary>
        /// 根据ContentType返回知道的类型
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns></returns>
        internal static KnownTypes GetKnownTypes(string contentType)
        {
            // Only exact matches after trimming and lowercasing are recognized, so "text/css;
            // charset=utf-8" is Unknown.
            contentType = contentType.ToLower().Trim();
            KnownTypes type = KnownTypes.Unknown;

            switch (contentType)
            {
                case "application/x-javascript":
                    type = KnownTypes.JavaScript;
                    break;
                case "text/css":
                    type = KnownTypes.Stylesheet;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Returns a predicate that keeps names ending in the type's extension, ignoring case and
        /// outer spaces; for Unknown, it keeps every name.
        /// </summary>
        internal static Func<string, bool> GetKnownFileNameEqualityComparer(KnownTypes type)
        {
            switch (type)
            {
                case KnownTypes.JavaScript:
                    return (fileName) =>
                    {
                        return fileName.Trim().EndsWith(".js", StringComparison.OrdinalIgnoreCase);
                    };
                case KnownTypes.Stylesheet:
                    return (fileName) =>
                    {
                        return fileName.Trim().EndsWith(".css", StringComparison.OrdinalIgnoreCase);
                    };
                default:
                    return (fileName) =>{ return true; };
            }
        }
    }
}
