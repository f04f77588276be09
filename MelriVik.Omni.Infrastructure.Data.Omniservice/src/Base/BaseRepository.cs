using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Plugin.Settings;

namespace MelriVik.Omni.Infrastructure.Data.Omniservice.Base
{
    /// <summary>
    /// Posts named operations to the back-office web service at the app setting "ServiceUrl".
    /// </summary>
    public class BaseRepository
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Posts the parameters as JSON to {ServiceUrl}/{operation} and returns the reply as T. An error
        /// reply raises an HttpRequestException carrying the service's message.
        /// </summary>
        protected T PostData<T>(object parameters, string operation)
        {
            var url = CrossSettings.Current.GetValueOrDefault("ServiceUrl", string.Empty).TrimEnd('/') + "/" + operation;
            var content = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");
            using (var response = client.PostAsync(url, content).GetAwaiter().GetResult())
            {
                var reply = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"{operation} failed: {reply}", null, response.StatusCode);
                }
                return JsonConvert.DeserializeObject<T>(reply);
            }
        }
    }
}
