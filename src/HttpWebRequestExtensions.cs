/*
 * Sends a dictionary as a URL-encoded form body by POST and returns the server's reply, so a web
 * form can be submitted in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

namespace Telmex
{
  public static class HttpWebRequestExtensions
  {
    public static HttpWebResponse Post(this HttpWebRequest request, IDictionary<string, string> parameters)
    {
      request.ContentType = "application/x-www-form-urlencoded";
      request.Method = "POST";

      // ASCII is enough because Uri.EscapeDataString percent-encodes every non-ASCII character.
      var encoding = new ASCIIEncoding();
      var buffer = new StringBuilder();

      foreach (var item in parameters)
        buffer.Append(Uri.EscapeDataString(item.Key ?? string.Empty) + "=" + Uri.EscapeDataString(item.Value ?? string.Empty) + "&");

      // Drops the ampersand appended after the last pair, so two pairs give a=1&b=2.
      buffer.Remove(buffer.Length -1, 1); 

      var data = encoding.GetBytes(buffer.ToString());
      request.ContentLength = data.Length;

      using var stream = request.GetRequestStream();
      stream.Write(data, 0, data.Length);

      stream.Close();

      return request.GetResponse() as HttpWebResponse;
    }
  }
}
