/*
 * Defines the envelope that wraps every telemetry event: who sent it, which app, channel and
 * device, when it happened, where, and the event-specific parameters. JSON keys are kept to one or
 * two letters, and the same short key can mean different things at different levels. For example,
 * "g" is the top-level GeoInfo but IsGenuine inside AppInfo, and "lu" is LastUpdate in
 * DeviceInfoModel but Latitude in GeoInfoModel. PostClient queues these objects, stamps UserInfo
 * before each upload, and can store them as JSON and read them back.
 */
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    /// <summary>
    /// Most setters are internal, so code outside the assembly can set only UserInfo, ChannelName
    /// and EventParam. EventParam is typed as the interface, and Newtonsoft serializes it by its
    /// runtime type, so the properties of the concrete parameter class are written too.
    /// </summary>
    [JsonObject]
    public class ZenveTorParamModel
    {

        /// <summary>
        /// 使用登录ID
        /// </summary>
        [JsonProperty("id")]
        public string UserID { get; internal set; }

        /// <summary>
        /// 用户相关信息
        /// </summary>
        [JsonProperty("u")]
        public UserInfoModel UserInfo { get; set; }

        /// <summary>
        /// 应用自身信息
        /// </summary>
        [JsonProperty("a")]
        public AppInfoModel AppInfo { get; internal set; }

        /// <summary>
        /// app 发布渠道
        /// </summary>
        [JsonProperty("c")]
        public string ChannelName { get; set; }

        /// <summary>
        /// Has no description of its own; it holds the hardware and system details together with
        /// several device identifiers, and every one of them is set only inside the assembly.
        /// </summary>
        [JsonProperty("d")]
        public DeviceInfoModel DeviceInfo { get; internal set; }

        /// <summary>
        /// 分组ID自动取时间
        /// </summary>
        [JsonProperty("s")]
        public string SessionID { get; internal set; }

        /// <summary>
        /// 事件名称
        /// </summary>
        [JsonProperty("en")]
        public string EventName { get; internal set; }

        /// <summary>
        /// 事件发生时间戳 毫秒
        /// </summary>
        [JsonProperty("et")]
        public long EventTime { get; internal set; }

        /// <summary>
        /// 事件携带参数
        /// </summary>
        [JsonProperty("ep")]
        public IEventParamModel EventParam { get; set; }

        /// <summary>
        /// 位置信息
        /// </summary>
        [JsonProperty("g")]
        public GeoInfoModel GeoInfo { get; internal set; }

        /// <summary>
        /// Identifies the user and their VIP state. PostClient.Send overwrites IsVip with
        /// PostClient.ChangeVip and Type with a fixed value before each upload. Values callers put
        /// in those two properties therefore never reach the server.
        /// </summary>
        public class UserInfoModel
        {
            /// <summary>
            /// 使用登录ID
            /// </summary>
            [JsonProperty("id")]
            public string LoginID { get; }
            /// <summary>
            /// 使用用户IP
            /// </summary>
            [JsonProperty("ip")]
            public string UserIP { get; set; }

            /// <summary>
            /// 会员时长
            /// </summary>
            [JsonProperty("vd")]
            public string VIPDuration { get; }

            /// <summary>
            /// vip功能
            /// </summary>
            [JsonProperty("vf")]
            public string VIPFunctions { get; set; }

            /// <summary>
            /// 用户角色
            /// </summary>
            [JsonProperty("v")]
            public bool IsVip { get; set; }
            /// <summary>
            /// Send sets this to "b" on every message it uploads, replacing any value already
            /// present.
            /// </summary>
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// Describes the application build and how it was installed. Unlike DeviceInfoModel and
        /// GeoInfoModel, every setter here is public. AppVersionCode is kept as a string, and
        /// SignMd5 holds the package signature hash as text.
        /// </summary>
        public class AppInfoModel
        {
            /// <summary>
            /// 应用名称：AppProductID
            /// </summary>
            [JsonProperty("ad")]
            public string AppName { get; set; }

            /// <summary>
            /// 应用版本名：AppVersion
            /// </summary>
            [JsonProperty("av")]
            public string AppVersionName { get; set; }

            /// <summary>
            /// 应用版本号
            /// </summary>
            [JsonProperty("vc")]
            public string AppVersionCode { get; set; }

            /// <summary>
            /// 产品渠道
            /// </summary>
            [JsonProperty("ns")]
            public string InstallSource { get; set; }

            /// <summary>
            /// 安装位置调整为App信息
            /// 首次安装来源渠道
            /// </summary>
            [JsonProperty("fa")]
            public string FirstActiveChannelName { get; set; }

            /// <summary>
            /// 激活状态
            /// </summary>
            [JsonProperty("g")]
            public bool IsGenuine { get; set; }

            /// <summary>
            /// 软件包签名MD5值
            /// </summary>
            [JsonProperty("sm")]
            public string SignMd5 { get; set; }
        }

        /// <summary>
        /// Screen height and width are ints and FirstInstall and LastUpdate are longs. Physical
        /// memory and screen resolution are strings, so their format is whatever the filling code
        /// writes.
        /// </summary>
        public class DeviceInfoModel
        {
            /// <summary>
            /// 设备信息
            /// </summary>
            [JsonProperty("d")]
            public string DeviceID { get; internal set; }

            /// <summary>
            /// Android OAID
            /// </summary>
            [JsonProperty("o")]
            public string OAID { get; internal set; }

            /// <summary>
            /// windows 识别码
            /// </summary>
            [JsonProperty("w")]
            public string WMDeviceID { get; internal set; }

            /// <summary>
            /// Has no description. It serializes under "c", the same letter used for ChannelName at
            /// the top level and Country in GeoInfoModel.
            /// </summary>
            [JsonProperty("c")]
            public string Category { get; internal set; }

            /// <summary>
            /// 设备操作系统
            /// </summary>
            [JsonProperty("os")]
            public string OS { get; internal set; }

            /// <summary>
            /// 操作系统版本号
            /// </summary>
            [JsonProperty("ov")]
            public string OSVersion { get; internal set; }

            /// <summary>
            /// 系统语言
            /// </summary>
            [JsonProperty("lg")]
            public string Language { get; internal set; }

            /// <summary>
            /// 设备品牌
            /// </summary>
            [JsonProperty("db")]
            public string DeviceBrand { get; internal set; }

            //大小写存储
            /// <summary>
            /// 设备型号
            /// </summary>
            [JsonProperty("dm")]
            public string DeviceModels { get; internal set; }

            /// <summary>
            /// 设备物理内存
            /// </summary>
            [JsonProperty("pm")]
            public string PhysicalMemory { get; internal set; }

            /// <summary>
            /// 设备屏幕高度
            /// </summary>
            [JsonProperty("sh")]
            public int ScreenHeight { get; internal set; }

            /// <summary>
            /// 设备屏幕宽度
            /// </summary>
            [JsonProperty("sw")]
            public int ScreenWidth { get; internal set; }

            /// <summary>
            ///设备截图像素
            /// </summary>
            [JsonProperty("s")]
            public string ScreenResolution { get; internal set; }

            /// <summary>
            /// 首次安装时间
            /// </summary>
            [JsonProperty("fi")]
            public long FirstInstall { get; internal set; }

            /// <summary>
            /// 最后一次更新时间
            /// </summary>
            [JsonProperty("lu")]
            public long LastUpdate { get; internal set; }

            /// <summary>
            /// 电脑主板唯一标识符
            /// </summary>
            [JsonProperty("biosUuid")]
            public string BIOSUUID { get; internal set; }

            /// <summary>
            /// CPUID
            /// </summary>
            [JsonProperty("cpuId")]
            public string CpuId { get; internal set; }

            /// <summary>
            /// MachineGUID
            /// </summary>
            [JsonProperty("machineGuid")]
            public string MachineGUID { get; internal set; }
        }

        /// <summary>
        /// Holds location as text: Longitude and Latitude are strings, not numbers, under the keys
        /// "lt" and "lu". All setters are internal.
        /// </summary>
        public class GeoInfoModel
        {
            /// <summary>
            /// 区域（大洲）
            /// </summary>
            [JsonProperty("z")]
            public string Zone { get; internal set; }
            /// <summary>
            /// 国家：CN
            /// </summary>
            [JsonProperty("c")]
            public string Country { get; internal set; }

            /// <summary>
            /// 省
            /// </summary>
            [JsonProperty("p")]
            public string Provice { get; internal set; }

            /// <summary>
            /// 城市
            /// </summary>
            [JsonProperty("cy")]
            public string City { get; internal set; }

            /// <summary>
            /// 街道
            /// </summary>
            [JsonProperty("s")]
            public string Street { get; internal set; }

            /// <summary>
            /// 经度
            /// </summary>
            [JsonProperty("lt")]
            public string Longitude { get; internal set; }

            /// <summary>
            /// 纬度
            /// </summary>
            [JsonProperty("lu")]
            public string Latitude { get; internal set; }
        }
    }
}
