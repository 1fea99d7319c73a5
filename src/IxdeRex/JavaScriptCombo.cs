/*
 * JavaScript combo: remote files and local paths that begin with "/Scripts/" are flagged safe, the
 * rest are counted as unsafe, and the content type is "application/x-javascript".
 */
namespace IxdeRex
{
    /// <summary>
    /// Javascript合并操作类
    /// </summary>
    public class JavaScriptCombo : Combo
    {

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="filePaths"></param>
        public JavaScriptCombo(ComboFile[] filePaths)
            :base(filePaths)
        {
            _standardContentTypeString = "application/x-javascript";
        }

        public override int FilterFilePath()
        {
            int invalidCount = base.FilterFilePath();

            foreach (var file in Files)
            {
                // Called from the base constructor before this constructor's body runs; the prefix
                // test is case-sensitive, so "/scripts/a.js" is flagged unsafe.
                if (!file.IsRemote && !file.Path.StartsWith("/Scripts/"))
                {
                    file.SetSafe(false);
                    invalidCount++;
                }
                else
                {
                    file.SetSafe(true);
                }
            }

            return invalidCount;
        }
    }
}
