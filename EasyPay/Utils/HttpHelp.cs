/*
 * Fetches a URL with a plain GET and a ten-second timeout. It returns the body, or an empty string
 * for any unsuccessful response.
 */
using RestSharp;

namespace EasyPay.Utils
{
    public static class HttpHelp
    {
        /// <summary> GET 请求的内容；失败时为空字符串 </summary>
        public static string GetHtmlContent(string url)
        {
            var response = new RestClient { Timeout = 10000 }.Execute(new RestRequest(url, Method.GET));
            return response.IsSuccessful ? response.Content : string.Empty;
        }
    }
}
