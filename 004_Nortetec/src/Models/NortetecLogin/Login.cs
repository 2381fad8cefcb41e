/*
 * Login result. Its JSON "user" and "error" members map to displayName and errorMessage.
 */
using Newtonsoft.Json;

namespace Nortetec.Models.NortetecLogin
{
    public class Login
    {
        public string token { get; set; }
        [JsonProperty(PropertyName = "user")]
        public string displayName { get; set; }
        [JsonProperty(PropertyName = "error")]
        public string errorMessage { get; set; }
        public LoginStatus status { get; set; }
    }
}
