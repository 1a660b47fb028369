/*
 * Static helpers that send JSON HTTP requests, creating and disposing a new HttpClient on each
 * call. Every call sends the X-ClientId header, and a Bearer authorization header when the token
 * is not blank. The optional timeout is given in seconds. The POST helper returns the body
 * together with the status code, while both GET helpers return the body only on success and an
 * empty string otherwise.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;

namespace Syretor.Util;

public class Http
{
    /// <summary>
    /// Sent as the X-ClientId header on every request made by this class.
    /// </summary>
    private const string clientId = "YOUR_CLIENT_ID";
    public static async Task<Tuple<string, HttpStatusCode>> HttpPost(string route, string objectRequest, string bearerToken = "", long? timeOut = null, Dictionary<string, string>? headers = null)
    {
        StringContent content = new StringContent(objectRequest, Encoding.UTF8, "application/json");

        using (HttpClient client = new HttpClient())
        {
            // The timeout is in seconds, so 30 gives a 30-second limit; null keeps HttpClient's
            // default timeout.
            if (timeOut != null)
                client.Timeout = TimeSpan.FromSeconds(timeOut.GetValueOrDefault());
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("X-ClientId", clientId);
            if (headers != null)
            {
                if (headers.Any())
                {
                    foreach (var item in headers)
                    {
                        // Added to the client's default headers, which validate the name and
                        // value, so a malformed header throws here.
                        client.DefaultRequestHeaders.Add(item.Key, item.Value);
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(bearerToken))
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            var response = await client.PostAsync(route, content).ConfigureAwait(false);
            // The body and status are returned for any status code, so error handling is left to
            // the caller.
            return Tuple.Create(response.Content.ReadAsStringAsync().Result, response.StatusCode);
        }
    }

    public static async Task<string> HttpGet(string route, string extraParameters, string bearerToken = "", long? timeOut = null)
    {
        using (HttpClient client = new HttpClient())
        {
            if (timeOut != null)
                client.Timeout = TimeSpan.FromSeconds(timeOut.GetValueOrDefault());
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("X-ClientId", clientId);
            if (!string.IsNullOrWhiteSpace(bearerToken))
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            // Route and extraParameters are joined with no separator, so route "api/x" with
            // "?id=5" requests "api/x?id=5".
            HttpResponseMessage response = await client.GetAsync($"{route}{extraParameters}").ConfigureAwait(false);
            // A failure status yields an empty string, which looks the same as a successful empty
            // body.
            return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : "";
        }
    }

    public static async Task<string> HttpGet(string route, string extraParameters, Dictionary<string, string>? headers, string bearerToken = "", long? timeOut = null)
    {
        using (var client = new HttpClient())
        {
            if (timeOut != null)
                client.Timeout = TimeSpan.FromSeconds(timeOut.GetValueOrDefault());
            if (!string.IsNullOrWhiteSpace(bearerToken))
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            client.DefaultRequestHeaders.Add("X-ClientId", clientId);
            using (var request = new HttpRequestMessage(HttpMethod.Get, $"{route}"))
            {
                // In this overload, extraParameters is sent as a JSON request body rather than in
                // the URL.
                request.Content = new StringContent(extraParameters, null, "application/json");
                if (headers != null)
                {
                    if (headers.Any())
                    {
                        foreach (var item in headers)
                        {
                            // These headers go on this request only and skip validation; a header
                            // that cannot be added is dropped without error.
                            request.Headers.TryAddWithoutValidation(item.Key, item.Value);
                        }
                    }
                }
                var response = await client.SendAsync(request);
                return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : "";
            }
        }

    }
}
