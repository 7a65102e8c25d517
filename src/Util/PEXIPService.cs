/*
 * Pushes a room's conference settings to the meeting platform. It reads the first stored
 * credential row, decrypts the user name and password with Encryption, and sends the JSON as an
 * HTTP PATCH with Basic authentication to the room's ManagementHost joined with its ResourceUrl.
 * The call blocks until the platform answers. Any failure, including a non-success status, is
 * logged with the room and address, then rethrown to the caller.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Ralvivia.PEXIP.Api.DB;
using Ralvivia.PEXIP.Api.Models;
using Ralvivia.PEXIP.Api.Security;
using Serilog;

namespace Ralvivia.PEXIP.Api.Util
{
    public static class PEXIPService
    {
        /// <summary>
        /// One HttpClient is shared by all calls, so connections are reused rather than opened for
        /// each request.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// PATCHes the room's conference resource on the platform's management API with the given
        /// JSON, authenticated with the stored platform credentials.
        /// </summary>
        public static void UpdateConferenceDetails(string json, StockRoom room, ApiDBContext db)
        {
            if (room == null) throw new ArgumentNullException(nameof(room));
            if (db == null) throw new ArgumentNullException(nameof(db));
            PEXIPConfig config = db.PEXIPConfig.FirstOrDefault();
            if (config == null)
            {
                throw new InvalidOperationException("No platform credentials have been set.");
            }
            // The same salts that Management/SetPexipUser encrypted them with.
            string username = Encryption.Decrypt(config.Username, "Pexip#PassSalt");
            string password = Encryption.Decrypt(config.Password, "Pexip#UserSalt");

            var uri = new Uri(room.ManagementHost.TrimEnd('/') + "/" + room.ResourceUrl.TrimStart('/'));
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), uri)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            // The Basic credentials are the Base64 of the UTF-8 bytes of user:password.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));

            Log.Verbose("UpdateConferenceDetails: PATCH " + uri + " for room " + room.Id);
            try
            {
                using (HttpResponseMessage response = client.SendAsync(request).Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException("The platform answered " + (int)response.StatusCode + " " + response.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UpdateConferenceDetails failed for room " + room.Id + " at " + uri);
                throw;
            }
        }
    }
}
