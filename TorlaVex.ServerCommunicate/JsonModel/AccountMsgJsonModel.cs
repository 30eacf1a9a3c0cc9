/*
 * Json.NET shapes for the account reply. An envelope with a success flag, status code, message and
 * server time wraps the account data: token, user id, mobile, flags, validity strings and the list
 * of function entitlements. Each JsonProperty name equals its C# name, so renaming a property also
 * changes the name on the wire unless the attribute is kept.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TorlaVex.ServerCommunicate.JsonModel
{
    public class AccountBaseJsonModel
    {
        /// <summary>
        /// Start and expiry times stay raw strings; nothing in these models parses them.
        /// </summary>
        [JsonProperty(PropertyName = "timeExpire")]
        public string timeExpire { get; set; }

        [JsonProperty(PropertyName = "timeStart")]
        public string timeStart { get; set; }

        [JsonProperty(PropertyName = "mobile")]
        public string mobile { get; set; }

        [JsonProperty(PropertyName = "isR")]
        public bool isR { get; set; }

        [JsonProperty(PropertyName = "accessToken")]
        public string accessToken { get; set; }

        [JsonProperty(PropertyName = "userId")]
        public string userId { get; set; }

        [JsonProperty(PropertyName = "isSync")]
        public bool isSync { get; set; }

        [JsonProperty(PropertyName = "createDate")]
        public string createDate { get; set; }

        [JsonProperty(PropertyName = "functions")]
        public List<AccountBaseJsonFunctionModel> functions { get; set; }
    }

    public class AccountMsgJsonModel
    {
        [JsonProperty(PropertyName = "succ")]
        public bool succ { get; set; }

        [JsonProperty(PropertyName = "statusCode")]
        public int statusCode { get; set; }

        [JsonProperty(PropertyName = "msg")]
        public string msg { get; set; }

        [JsonProperty(PropertyName = "data")]
        public AccountBaseJsonModel data { get; set; }

        [JsonProperty(PropertyName = "time")]
        public long time { get; set; }
    }
}
