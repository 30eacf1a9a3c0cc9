/*
 * Holds the parameters of a file-conversion event for JSON upload. Location is an internal field,
 * yet its JsonProperty attribute still makes Newtonsoft write it. ConvertType has no attribute and
 * goes out under its own name.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    public class ConvertFileEventParamModel: IEventParamModel
    {
        [JsonProperty("location")]
        internal string Location;  // 转换位置(转换进度)

        [JsonProperty("uploadKey")]
        public string UploadKey { get; internal set; }  // 来源

        [JsonProperty("FileName")]
        public string FileName { get; internal set; }     // 转换文件类型, (原文件后缀， 如：.pdf)

        /// <summary>
        /// Typed as object, so whatever value is assigned is written in that value's own JSON
        /// shape.
        /// </summary>
        public object ConvertType { get; internal set; }   // 转换格式   (例如：pdf-word)

    }
}
