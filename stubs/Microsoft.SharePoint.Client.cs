// Stand-in for SharePoint's client library (Microsoft.SharePoint.Client, the CSOM), which no registry here serves.
// Only the members the project calls, with the real API's signatures. Files are fetched over HTTP from the site's server
// (the stand-in server in SharePointServer/ here); sign-in is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    public class ClientObject
    {
        protected ClientObject(ClientContext context)
        {
            Context = context;
        }

        public ClientContext Context { get; }
    }

    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    public class ClientContext : IDisposable
    {
        private readonly List<Action> _pendingRequests = new List<Action>();

        public ClientContext(string webFullUrl)
        {
            Url = webFullUrl;
        }

        public string Url { get; }

        public Web Web => new Web(this);

        /// <summary>
        /// Nothing is loaded beside what ExecuteQuery fetches: the stand-in's objects hold only their urls.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
        }

        /// <summary>
        /// Sends the requests queued since the last call, such as File.OpenBinaryStream.
        /// </summary>
        public void ExecuteQuery()
        {
            _pendingRequests.ForEach(request => request());
            _pendingRequests.Clear();
        }

        internal void AddRequest(Action request)
        {
            _pendingRequests.Add(request);
        }

        internal Stream Download(string serverRelativeUrl)
        {
            using (WebClient client = new WebClient())
            {
                return new MemoryStream(client.DownloadData(new Uri(new Uri(Url), serverRelativeUrl)));
            }
        }

        public void Dispose()
        {
        }
    }

    public class Web : ClientObject
    {
        internal Web(ClientContext context) : base(context)
        {
        }

        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            return new File(Context, serverRelativeUrl);
        }
    }

    public class ListItem : ClientObject
    {
        internal ListItem(ClientContext context) : base(context)
        {
        }
    }

    public class FileInformation
    {
        public Stream Stream { get; internal set; }
    }

    public class File : ClientObject
    {
        private readonly string _serverRelativeUrl;

        internal File(ClientContext context, string serverRelativeUrl) : base(context)
        {
            _serverRelativeUrl = serverRelativeUrl;
        }

        public ListItem ListItemAllFields => new ListItem(Context);

        public ClientResult<Stream> OpenBinaryStream()
        {
            ClientResult<Stream> result = new ClientResult<Stream>();
            Context.AddRequest(() => result.Value = Context.Download(_serverRelativeUrl));
            return result;
        }

        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            return new FileInformation { Stream = context.Download(serverRelativeUrl) };
        }
    }
}
