/*
 * Shared helpers: one HTTP request through RestSharp, millisecond Unix timestamps and CSV quoting.
 */
using System;
using System.Collections.Generic;
using RestSharp;

namespace ULib
{
    public static class Utilities
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Sends one request to url; each data entry goes as a request parameter.
        /// </summary>
        public static IRestResponse Request(string url, Method method, Dictionary<string, string> data = null, string contentType = null)
        {
            var client = new RestClient(url);
            var request = new RestRequest(method);
            if (!string.IsNullOrEmpty(contentType))
                request.AddHeader("Content-Type", contentType);
            if (data != null)
                foreach (var item in data)
                    request.AddParameter(item.Key, item.Value);
            return client.Execute(request);
        }

        public static long GetLongTimestamp()
        {
            return GetLongTimestamp(DateTime.Now);
        }

        /// <summary>
        /// Milliseconds since the Unix epoch; a time of unspecified kind counts as local.
        /// </summary>
        public static long GetLongTimestamp(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        public static DateTime GetLocalTimeFromLongTimestamp(long timestamp)
        {
            return Epoch.AddMilliseconds(timestamp).ToLocalTime();
        }

        /// <summary>
        /// Quotes a value holding a comma, a quote or a line break, doubling its quotes.
        /// </summary>
        public static string ToCsvValue(string value)
        {
            if (value == null)
                return "";
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
