/*
 * Carries an exception report, giving where it came from and its message. SerialNo is a string
 * here, unlike the numeric SerialNo in the other parameter models.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    public class WinExceptionEventParamModel: IEventParamModel
    {
        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; }

        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }

        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }
    }
}
