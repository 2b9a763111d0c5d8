// Stand-in for EasyHttp, which no registry serves here: the body of an HTTP response as text.
namespace EasyHttp.Http
{
    public class HttpResponse
    {
        internal HttpResponse(string rawText)
        {
            RawText = rawText;
        }

        public string RawText { get; }
    }
}
