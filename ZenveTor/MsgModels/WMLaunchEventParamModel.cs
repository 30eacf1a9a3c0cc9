/*
 * Carries launch timing values and a serial number with a total count, all stored as long numbers
 * under attribute-given keys. Setters are internal, so only code in the assembly fills them.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    public class WMLaunchEventParamModel: IEventParamModel
    {
        [JsonProperty("first_launch")]
        public long FirstLauch { get; internal set; }

        [JsonProperty("first_install")]
        public long FirstInstall { get; internal set; }

        [JsonProperty("last_update")]
        public long LastUpdate { get; internal set; }

        [JsonProperty("serialNo")]
        public long SerialNo { get; internal set; }

        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }
    }
}
