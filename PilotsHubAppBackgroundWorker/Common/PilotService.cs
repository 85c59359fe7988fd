/*
 * Sends the background tasks' requests to the content service as JSON over one shared HttpClient.
 * The getters build their path with the same five query parameters and go through GetAsync, while
 * other services call GetAsync and PostAsync directly. Request joins each path to the SERVICE_URI
 * address and adds the signed-in ticket as a bearer token when there is one. JsonOptions is also
 * used by PersistencyDataService for the stored toast file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using PilotContracts.DataContracts;
using PilotsHubApp.Core;

namespace PilotsHubApp.Common
{
    /// <summary>
    /// Client of the hub's content service; calls carry the signed-in user's ticket.
    /// </summary>
    public sealed class PilotService
    {
        /// <summary>
        /// Web defaults give camelCase names and case-insensitive reading; the converter writes
        /// enums such as ToastType by name, not by number.
        /// </summary>
        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
        /// <summary>
        /// One client serves the whole process, so connections are reused across calls.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public static PilotService Instance { get; } = new PilotService();

        /// <summary>
        /// The service's address, set by the SERVICE_URI environment variable.
        /// </summary>
        public static string DefaultServiceUri => Environment.GetEnvironmentVariable("SERVICE_URI");

        public Task<LiveTileData> GetLiveTileDataAsync(string buildLab, string formFactor, string locale, string deviceId, string ring, CancellationToken token)
        {
            return GetAsync<LiveTileData>("pilot/livetiles" + Query(buildLab, formFactor, locale, deviceId, ring), token);
        }

        public async Task<IEnumerable<ToastData>> GetToastableContent(string buildLab, string locale, string formFactor, string deviceId, string ring, CancellationToken token)
        {
            // Here locale comes before formFactor in the parameters, unlike the other getters, but
            // Query still receives them in its own order.
            return await GetAsync<List<ToastData>>("pilot/toasts" + Query(buildLab, formFactor, locale, deviceId, ring), token);
        }

        /// <summary>
        /// The newest build offered to this device.
        /// </summary>
        public Task<FlightInfo> GetFlightInfoAsync(string buildLab, string formFactor, string locale, string deviceId, string ring, CancellationToken token)
        {
            return GetAsync<FlightInfo>("pilot/flights" + Query(buildLab, formFactor, locale, deviceId, ring), token);
        }

        internal async Task<T> GetAsync<T>(string path, CancellationToken token)
        {
            using var response = await Client.SendAsync(Request(HttpMethod.Get, path, null), token);
            // A status outside the success range throws HttpRequestException before the body is
            // read; the response is disposed when the method returns.
            return await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<T>(JsonOptions, token);
        }

        internal async Task PostAsync(string path, object body, CancellationToken token)
        {
            using var response = await Client.SendAsync(Request(HttpMethod.Post, path, JsonContent.Create(body, options: JsonOptions)), token);
            response.EnsureSuccessStatusCode();
        }

        private static HttpRequestMessage Request(HttpMethod method, string path, HttpContent content)
        {
            var request = new HttpRequestMessage(method, DefaultServiceUri?.TrimEnd('/') + "/" + path) { Content = content };
            var ticket = ApplicationModel.UserIdentityService.Ticket;
            if (ticket != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ticket);
            }
            return request;
        }

        private static string Query(string buildLab, string formFactor, string locale, string deviceId, string ring)
        {
            var values = new[] { ("buildLab", buildLab), ("formFactor", formFactor), ("locale", locale), ("deviceId", deviceId), ("ring", ring) };
            // Null values become empty and each value is escaped, so locale "en-US" and ring null
            // give "...&locale=en-US&deviceId=...&ring=".
            return "?" + string.Join("&", values.Select(v => v.Item1 + "=" + Uri.EscapeDataString(v.Item2 ?? string.Empty)));
        }
    }
}
