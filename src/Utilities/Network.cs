/*
 * Static HTTP wrapper for the tracking server. Login posts credentials and, on success, stores the
 * returned token as the Authorization header and keeps the user id; Authenticated then reports
 * whether that header is present. UploadDataX posts device data and takes updated QNH and
 * temperature from the reply; CurrentQNH is also read by MessageHandler when it computes
 * altitudes. It converts the returned positions to ExternalPos with an altitude, hands them to
 * OnExternalPositions, and passes the reply's data array to onFinish. Both calls go through
 * SendRequest, which turns any failure into an empty string.
 */
using Balloons.Model;
using Newtonsoft.Json;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Balloons.Utilities
{
    public static class Network
    {
        private static readonly string _baseUri = Environment.GetEnvironmentVariable("BALLOONS_SERVER") ?? "https://tracking-api.example:3012/v1/";
        private static readonly string _loginUrlSuffix = "users/login";
        private static readonly string _uploadDataUrlSuffix = "upload";
        private static HttpClient _client = new HttpClient();

        public static int UserId = 0;
        public static float CurrentQNH = 1013.25f;
        public static float CurrentTmp = 23;
        public static bool Authenticated { get => _client.DefaultRequestHeaders.Contains("Authorization"); }

        public static event ExternalPositions OnExternalPositions;

        static Network()
        {
            // Requests that take longer than 20 seconds throw and end up in SendRequest's catch
            // block.
            _client = new HttpClient()
            {
                Timeout = new TimeSpan(0, 0, 20)
            };
        }

        public static async Task<(int Status, string Error)> Login(string username, string password)
        {
            Dictionary<string, string> loginData = new Dictionary<string, string>
            {
                ["email"] = username,
                ["password"] = password
            };

            JSONNode jsonResponse = JSON.Parse(await SendRequest(_loginUrlSuffix, JsonConvert.SerializeObject(loginData)));

            // Reached when the reply text parses to no JSON node.
            if (jsonResponse == null)
                return (1, "NR");

            if (jsonResponse != null && jsonResponse["success"].AsBool)
            {
                // An existing token is removed first because adding a header does not replace its
                // old value.
                if (_client.DefaultRequestHeaders.Contains("Authorization"))
                    _client.DefaultRequestHeaders.Remove("Authorization");

                _client.DefaultRequestHeaders.Add("Authorization", jsonResponse["token"].Value);
                UserId = Int32.Parse(jsonResponse["user"]["id"].Value);
                return (0, null);
            }

            return (1, "Other error");
        }

        #region Upload data
        public static async Task<bool> UploadDataX(int senderId, string tableData, Action<JSONArray> onFinish)
        {
            return await Task.Run(async () =>
            {
                // tableData is inserted without quoting, so it must already be valid JSON;
                // senderId is sent as a string.
                JSONNode response = JSON.Parse(await SendRequest(_uploadDataUrlSuffix, $"{{\"sender\":\"{senderId}\",\"data\":{tableData}}}"));

                if (response != null && response["success"].AsBool)
                {
                    // These replace the values used both for the heights computed below and for
                    // altitudes computed elsewhere from CurrentQNH.
                    CurrentQNH = Single.Parse(response["qnh"].Value, CultureInfo.InvariantCulture);
                    CurrentTmp = Single.Parse(response["temperature"].Value, CultureInfo.InvariantCulture);

                    JSONArray positions = response["positions"].AsArray;
                    List<ExternalPos> externalPositions = new List<ExternalPos>();

                    if (positions != null && positions.Count > 0)
                    {
                        for (int i = 0; i < positions.Count; i++)
                        {
                            double pressure = Single.Parse(positions[i]["pressure"], CultureInfo.InvariantCulture);
                            // Barometric height from the ratio of QNH to the reported pressure,
                            // scaled by the current temperature in kelvin. When the pressure
                            // equals QNH, the ratio is 1 and the height is 0.
                            double height = (Math.Pow((CurrentQNH / pressure), 1 / 5.257) - 1) * (CurrentTmp + 273.15f) / 0.0065f;

                            externalPositions.Add(new ExternalPos()
                            {
                                deviceId = Int32.Parse(positions[i]["deviceId"].Value, CultureInfo.InvariantCulture),
                                Latitude = Single.Parse(positions[i]["lat"].Value, CultureInfo.InvariantCulture),
                                Longitude = Single.Parse(positions[i]["lon"].Value, CultureInfo.InvariantCulture),
                                Altitude = height,
                                Source = Int32.Parse(positions[i]["source"].Value, CultureInfo.InvariantCulture)
                            });
                        }
                    }

                    // The event is raised even when the list is empty.
                    OnExternalPositions?.Invoke(externalPositions);

                    onFinish?.Invoke(response["data"].AsArray);

                    return true;
                }
                else
                {
                    return false;
                }
            });
        }

        private static async Task<string> SendRequest(string urlSuffix, string json)
        {
            try
            {
                StringContent stringContent = new StringContent(json ?? string.Empty, System.Text.Encoding.UTF8, "application/json");
                // The URI is plain concatenation, so the base must end with a slash for the suffix
                // to form a path segment.
                HttpResponseMessage httpResponseMessage = await _client.PostAsync(new Uri(_baseUri + urlSuffix), stringContent);
                // A non-success status throws here, so callers see an empty string for HTTP errors
                // as well as for network failures.
                httpResponseMessage.EnsureSuccessStatusCode();
                return await httpResponseMessage.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                string logMessage = ex.Message + "\n" + ex.StackTrace;
                Xamarin.Forms.DependencyService.Get<ICommon>().Log(logMessage);
                return string.Empty;
            }
        }
        #endregion
    }
}
