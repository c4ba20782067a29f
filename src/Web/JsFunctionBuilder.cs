using System.Collections.Generic;
using Alnovo.Common;

namespace Alnovo.Web
{
    /// <summary>
    /// Builds a client function "function FunctionName(Parameters) body" and registers it once
    /// on the current page.
    /// </summary>
    public class JsFunctionBuilder
    {
        private string _body = string.Empty;
        private List<string> _parameters = new List<string>();

        public string FunctionName { get; set; }

        public List<string> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// The body with its braces.
        /// </summary>
        public void SetBody(string body)
        {
            _body = body;
        }

        public override string ToString()
        {
            return string.Format("function {0}({1}) {2}", FunctionName, string.Join(", ", Parameters), _body);
        }

        /// <summary>
        /// Outside a page request nothing is registered.
        /// </summary>
        public void Register()
        {
            var pg = CFuncs.GetCurrentPage();
            if (pg != null)
            {
                pg.AppendJs(FunctionName, ToString());
            }
        }
    }
}
