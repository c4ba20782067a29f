using System.Web;
using Alnovo.Common;

namespace Alnovo.Web
{
    /// <summary>
    /// Response helpers for HTTP handlers.
    /// </summary>
    public static class CWebFuncs
    {
        /// <summary>
        /// The response is plain text.
        /// </summary>
        public static void ItsTextContent(HttpContext context)
        {
            context.Response.ContentType = CContentTypeConst.TEXT;
        }

        /// <summary>
        /// Lets pages of other sites read the response.
        /// </summary>
        public static void AllowCrossDomainCall(HttpContext context)
        {
            context.Response.AppendHeader("Access-Control-Allow-Origin", "*");
        }
    }
}
