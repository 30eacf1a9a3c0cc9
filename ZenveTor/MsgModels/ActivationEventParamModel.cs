/*
 * Carries a single activation-event parameter, the active time as a string, serialized under the
 * JSON key "active_time".
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    public class ActivationEventParamModel: IEventParamModel
    {
        [JsonProperty("active_time")]
        public string ActiveTime { get; internal set; }   // 激活时长
    }
}
