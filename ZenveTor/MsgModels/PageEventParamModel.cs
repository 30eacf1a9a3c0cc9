/*
 * Holds the parameters for page and button events, and properties without a JsonProperty attribute
 * are written under their C# names. PostClient treats a page event whose PageURL is "Health" as a
 * heartbeat. For other pages it passes Location, ActionType and Statue to a factory that builds a
 * second event.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZenveTor.MsgModels
{
    public class PageEventParamModel: IEventParamModel
    {
        /// <summary>
        /// PostClient compares this to "Health" with an exact, case-sensitive match. Any other
        /// value, including null, counts as a normal page.
        /// </summary>
        [JsonProperty("pageUrl")]
        public string PageURL { get; internal set; }

        [JsonProperty("serialNo")]
        public int SerialNo { get; internal set; }

        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }

        public string customProperty { get; internal set; }
        //转换来源
        public string Source { get; internal set; }
        //点击的按钮是什么
        public string ActionType { get; internal set; }
        //是点赞 还是踩。
        public string function_name { get; internal set; }
        public string is_like { get; internal set; }
        public string step_name { get; internal set; }
        public string Statue { get; internal set; }
        public string PagesNum { get; internal set; }
        public string FailReason { get; internal set; }

        public string Location { get; internal set; }

        /// <summary>
        /// Written as a nested JSON object of string pairs, or as null when never assigned.
        /// </summary>
        public Dictionary<string,string> CustomDict { get; internal set; }

        /// <summary>
        /// 按钮点击数 参数
        /// </summary>
        public string Button_Click { get; internal set; }
        public string state { get; internal set; }
    }
}
