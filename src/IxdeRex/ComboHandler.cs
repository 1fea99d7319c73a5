/*
 * Handles each combo.axd request by handing the whole HttpContext to ComboHelper.AutoInovke with
 * true; IsReusable lets ASP.NET reuse one instance.
 */
using System.Web;

namespace IxdeRex
{
    /// <summary>
    /// 合并请求的处理程序，在Web.config中注册为combo.axd
    /// </summary>
    public class ComboHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            ComboHelper.AutoInovke(context, true);
        }
    }
}
