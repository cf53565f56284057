/*
 * Single HTTP client for the hive server. Every request carries the API key in an X-Auth-Token
 * header and resolves its relative URL against HIVE_SERVER_URL, or against the built-in default
 * when that variable is unset. GetAsync reads JSON with Newtonsoft.Json and tolerates bad fields.
 * PostAsync and PutAsync send DTOs as multipart form data through ToFormData, and PutJsonAsync
 * sends JSON. The write and delete calls throw HttpRequestException on any status other than 200.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HiveServer.Client
{
    public class ServerClient
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Read once per instance. A base without a trailing slash loses its last path segment when
        /// relative URLs are resolved against it.
        /// </summary>
        private readonly Uri _serverUri = new Uri(Environment.GetEnvironmentVariable("HIVE_SERVER_URL") ?? "https://main.apiary-server.example/");

        public ServerClient(string apiKey, bool allowSsl)
        {
            var httpHandler = new HttpClientHandler();

            if (!allowSsl)
            {
                // Where the device can't validate the server's certificate chain, only the chain is
                // let go: the certificate must still be there and name the server's host.
                httpHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, sslPolicyErrors) =>
                    (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.None;
            }
            
            _httpClient = new HttpClient(httpHandler);
            _httpClient.DefaultRequestHeaders.Add("X-Auth-Token", apiKey);
            _httpClient.BaseAddress = _serverUri;
        }

        public async Task PutJsonAsync<T>(string requestUrl, T data)
        {
            // JsonContent uses System.Text.Json, not Newtonsoft, so the JsonProperty names and
            // converters on the DTOs are not applied here.
            using (var result = await _httpClient.PutAsync(requestUrl, JsonContent.Create(data)))
            {
                // Only 200 counts as success, so a 201 or 204 reply also throws.
                if (result.StatusCode != HttpStatusCode.OK)
                {
                    throw new HttpRequestException($"Server responded {result}");
                }
            }
        }

        public async Task<TResult> GetAsync<TResult>(string requestUrl, params JsonConverter[] converters)
        {
            // GetStringAsync itself throws on a non-success status, so only a successful body
            // reaches the deserializer.
            string responseContent = await _httpClient.GetStringAsync(requestUrl);
            var settings = new JsonSerializerSettings
            {
                Error = HandleDeserializationError
            };
            // The caller's converters are added per call, beside those named by attributes.
            // Passing none is fine.
            converters.ForEach(c => settings.Converters.Add(c));
            return JsonConvert.DeserializeObject<TResult>(responseContent, settings);
        }

        private void HandleDeserializationError(object sender, ErrorEventArgs errorArgs)
        {
            var message = $"Error during parsing JSON occurred: {errorArgs.ErrorContext.Error}";
            System.Console.WriteLine($"Bad data from server! {message}");

            // Marking the error handled makes Json.NET skip only the failing member and carry on,
            // so one bad field keeps its default instead of failing the whole read.
            errorArgs.ErrorContext.Handled = true;
        }

        public async Task PostAsync(string requestUrl, object data)
        {
            // Disposing the form content after the request also disposes the image streams it
            // wraps.
            using (var content = data.ToFormData())
            {
                using (var result = await _httpClient.PostAsync(requestUrl, content))
                {
                    if (result.StatusCode != HttpStatusCode.OK)
                    {
                        throw new HttpRequestException($"Server responded {result}");
                    }
                }
            }
        }

        public async Task PutAsync(string requestUrl, object data)
        {
            using (var content = data.ToFormData())
            {
                using (var result = await _httpClient.PutAsync(requestUrl, content))
                {
                    if (result.StatusCode != HttpStatusCode.OK)
                    {
                        throw new HttpRequestException($"Server responded {result}");
                    }
                }
            }
        }

        public async Task DeleteAsync(string requestUrl)
        {
            using (var result = await _httpClient.DeleteAsync(requestUrl))
            {
                if (result.StatusCode != HttpStatusCode.OK)
                {
                    throw new HttpRequestException($"Server responded {result}");
                }
            }
        }
    }
}
