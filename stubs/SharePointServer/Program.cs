// Plain stand-in for a SharePoint server, so that rules can be loaded from a SharePoint URL on this machine.
// It serves the files of a folder as the site given on the command line (on 127.0.0.1), and answers _api/contextinfo
// with the site's url in SharePoint's odata=verbose JSON. Nothing else of SharePoint is rebuilt.
// Usage: SharePointServer.exe <folder> <site url>, e.g. SharePointServer.exe rules http://127.0.0.1:8089/sites/corp/
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SharePointServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Console.WriteLine("Serving {0} as {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving <paramref name="folder"/> as the site <paramref name="siteUrl"/>; stop the returned listener to end.
        /// </summary>
        public static HttpListener Start(string folder, string siteUrl)
        {
            Uri site = new Uri(siteUrl.TrimEnd('/') + "/");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(site.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    Answer(context, folder, site);
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, string folder, Uri site)
        {
            string path = context.Request.Url.LocalPath;
            byte[] body = null;
            if (path.StartsWith(site.LocalPath, StringComparison.OrdinalIgnoreCase))
            {
                if (context.Request.HttpMethod == "POST" && path.EndsWith("/_api/contextinfo", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.ContentType = "application/json;odata=verbose";
                    // Only WebFullUrl is sent; SharePoint's contextinfo answer also carries a form
                    // digest value and its timeout.
                    body = Encoding.UTF8.GetBytes("{\"d\":{\"GetContextWebInformation\":{\"WebFullUrl\":\"" + site.AbsoluteUri.TrimEnd('/') + "\"}}}");
                }
                else if (context.Request.HttpMethod == "GET")
                {
                    // Names are matched without regard to case, as SharePoint does.
                    string file = path.Substring(site.LocalPath.Length).Split('/').Aggregate(folder, (directory, segment) => !Directory.Exists(directory) ? null :
                        Directory.EnumerateFileSystemEntries(directory).FirstOrDefault(e => string.Equals(Path.GetFileName(e), segment, StringComparison.OrdinalIgnoreCase)));
                    body = File.Exists(file) ? File.ReadAllBytes(file) : null;
                }
            }

            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
                context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
