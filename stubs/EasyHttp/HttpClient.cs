// Stand-in for EasyHttp, which no registry serves here: a plain HTTP GET on System.Net.
using System.Net;
using System.Text;

namespace EasyHttp.Http
{
    public class HttpClient
    {
        public HttpResponse Get(string uri)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                return new HttpResponse(web.DownloadString(uri));
            }
        }
    }
}
