/*
 * Reads a whole response body as UTF-8 text and disposes the stream and reader, so a response's
 * body can be read only once.
 */
using System.Text;
using System.Net;
using System.IO;

namespace Telmex
{
    public static class HttpWebResponseExtensions
    {
        public static string ReadString(this HttpWebResponse response)
        {
            using(var stream = response.GetResponseStream()){
                using (var sr = new StreamReader(stream, Encoding.GetEncoding("utf-8"))) {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
