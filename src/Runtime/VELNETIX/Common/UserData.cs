/*
 * Account data read from JSON, where the Zallafen account details are required and the
 * FantasyBooki account is optional.
 */
using Newtonsoft.Json;


namespace Briteto.VELNETIX {
    public class UserData {
        /// <summary>
        /// Required.Always makes Json.NET throw when this property is missing or null.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public ZallafenUserAccount UserAccountDetails { get; private set; }

        [JsonProperty]
        public FantasyBookiAccount FantasyBooki { get; private set; }
    }
}
