// Stand-in for MacroView.DMF.Interop, the maker's own library, which no registry serves.
// Only the members the project calls. Sign-in is not rebuilt: the context and the requests carry no credentials.
using System.Net;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace MacroView.DMF.Interop
{
    public static class AuthenticationManager
    {
        public static Task<ClientContext> GetAuthenticatedContextAsync(string siteUrl)
        {
            return Task.FromResult(new ClientContext(siteUrl));
        }
    }

    /// <summary>
    /// Web request to SharePoint; the real one signs it in against <c>absoluteRoot</c>.
    /// </summary>
    public class mvWebRequest
    {
        private readonly HttpWebRequest _request;

        public mvWebRequest(string url, string absoluteRoot)
        {
            _request = (HttpWebRequest)WebRequest.Create(url);
        }

        public string Accept
        {
            get { return _request.Accept; }
            set { _request.Accept = value; }
        }

        public string Method
        {
            get { return _request.Method; }
            set { _request.Method = value; }
        }

        public long ContentLength
        {
            get { return _request.ContentLength; }
            set { _request.ContentLength = value; }
        }

        public WebResponse GetResponse()
        {
            return _request.GetResponse();
        }
    }
}
