/*
 * HttpClient and HttpContent helpers that send and read JSON with Newtonsoft instead of
 * System.Text.Json.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace QuaveRix.Services.Impl;

public static class HttpClientExtensions
{
    public static Task<HttpResponseMessage> PostAsJsonAsync(this HttpClient client, string url, object data)
    {
        var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        return client.PostAsync(url, content);
    }

    public static async Task<T> ReadFromJsonAsync<T>(this HttpContent content)
    {
        var contentString = await content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<T>(contentString);
    }

    public static async Task<T> GetFromJsonAsync<T>(this HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        // Throws HttpRequestException on a non-success status instead of trying to parse an error
        // body.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>();
    }
}
