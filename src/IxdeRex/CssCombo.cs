/*
 * Stylesheet combo: remote files and local paths that begin with "/Styles/" are flagged safe, the
 * rest unsafe, and the content type is "text/css".
 */
namespace IxdeRex
{
    public class CssCombo : Combo
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="filePaths"></param>
        public CssCombo(ComboFile[] filePaths)
            :base(filePaths)
        {
            _standardContentTypeString = "text/css";
        }

        public override int FilterFilePath()
        {
            int invalidCount =  base.FilterFilePath();

            foreach (var file in Files)
            {
                // Runs inside the base constructor; the prefix test is case-sensitive, so
                // "/styles/a.css" is flagged unsafe.
                if (!file.IsRemote && !file.Path.StartsWith("/Styles/"))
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
