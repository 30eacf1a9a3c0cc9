/*
 * Builds analytics event models (ZenveTorParamModel) for the app. Initialize stores the app name,
 * version, channel, install and update times, VIP flag and a user dictionary in static fields, and
 * makes sure a Guid.xml file in the temp folder holds an identifier. After any argument check,
 * each event method calls GetStandardModel, which fills the user, app, device and geo sections
 * from those fields and from LocalInfoReader.Instance. It then stamps the process-wide session id,
 * an event name, the current Unix time in seconds and an event-specific parameter object. Most
 * methods also take serial numbers from DBHelper under a per-event key and under the shared key
 * "TotalCount".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ZenveTor.MsgModels;

namespace ZenveTor.Utils
{
    /// <summary>
    ///     埋点参数工厂
    /// </summary>
    public class BelviLixParamFactory
    {
        /// <summary>
        /// 全局session
        /// </summary>
        static string session = Guid.NewGuid().ToString();

        /// <summary>
        ///     APPID 不可为空
        /// </summary>
        private static int _appID;

        /// <summary>
        ///     应用名称 不可为空
        /// </summary>
        private static string _appName;

        /// <summary>
        ///     应用版本
        /// </summary>
        private static string _appVersion;

        /// <summary>
        /// 会员状态
        /// </summary>
        private static bool factoryIsVip = false;

        /// <summary>
        ///     渠道
        /// </summary>
        private static string _channelName;

        /// <summary>
        ///     首次激活时间
        /// </summary>
        private static long _firstInstall;

        /// <summary>
        ///     最后更新时间
        /// </summary>
        private static long _lastUpdate;

        /// <summary>
        ///     用户角色
        /// </summary>
        private static Dictionary<string, object> userAngle;

        /// <summary>
        /// Becomes true as the first step of Initialize, before the Guid.xml work, and then stays
        /// true for the rest of the process.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Backs UserInfo.IsVip in every standard model built after it is set. GetModelByPurchase
        /// overrides that value per event with its success flag, without changing this field.
        /// </summary>
        public static bool FactoryIsVip
        {
            get
            {
                return factoryIsVip;
            }
            set
            {
                factoryIsVip = value;
            }
        }
        public static Dictionary<string, object> UserAngle { get => userAngle; set => userAngle = value; }

        /// <summary>
        /// Instances hold no state of their own. Every event method reads only static fields, so
        /// any instance produces the same output.
        /// </summary>
        public BelviLixParamFactory()
        {
        }

        /// <summary>
        /// Each call overwrites all static settings, so a second call replaces the first. It then
        /// makes sure temp\Guid.xml holds a new Guid text when the file is missing or blank. An
        /// existing non-blank file is kept, so the id survives restarts for as long as the temp
        /// folder keeps it. File errors inside the try blocks are swallowed.
        /// </summary>
        public static void Initialize(string appName, string appVersion, string channelName, long firstInstall,
            long lastUpdate, bool isVip, Dictionary<string, object> userAngleValue)
        {
            IsInitialized = true;
            _appName = appName;
            _appVersion = appVersion;
            _channelName = channelName;
            _firstInstall = firstInstall;
            _lastUpdate = lastUpdate;
            FactoryIsVip = isVip;
            UserAngle = userAngleValue;

            if (!File.Exists(Path.Combine(Path.GetTempPath(), "Guid.xml")))
            {
                try
                {
                    // File.Create returns an open stream. Disposing it releases the handle, so
                    // WriteAllText can open the same path and overwrite the empty file.
                    File.Create(Path.Combine(Path.GetTempPath(), "Guid.xml")).Dispose();
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "Guid.xml"), System.Guid.NewGuid().ToString());
                }
                catch (Exception)
                {
                }
            }
            else if (string.IsNullOrWhiteSpace(File.ReadAllText(Path.Combine(Path.GetTempPath(), "Guid.xml"))))
            {
                // A file that exists but holds only whitespace is treated like a missing one and
                // is given a new Guid.
                try
                {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "Guid.xml"), System.Guid.NewGuid().ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        #region 单例

        /// <summary>
        /// Created on the first read and reused afterwards. Since the object has no instance state,
        /// any instance behaves the same.
        /// </summary>
        public static BelviLixParamFactory Instance
        {
            get
            {
                if (instance == null)
                    instance = new BelviLixParamFactory();
                return instance;
            }
        }

        private static BelviLixParamFactory instance;

        #endregion

        public static void SetUserID()
        {
        }

        private static string MACAddressToInt(string macaddress)
        {
            // Input already in upper-case Guid form is returned unchanged.
            if (IsGuidByReg(macaddress)) return macaddress;
            // Colons are stripped and the rest is parsed as base-16. For example,
            // "00:1A:2B:3C:4D:5E" becomes 0x001A2B3C4D5E.
            var maccode = Convert.ToInt64(string.Join("", macaddress.Split(':')), 16);
            // The first field takes the low 32 bits (0x2B3C4D5E in the example), and every other
            // field takes the lowest byte (0x5E). The result therefore depends mostly on the last
            // four bytes of the address.
            var g = new Guid((uint)maccode, (byte)maccode, (byte)maccode,
                (byte)maccode, (byte)maccode, (byte)maccode, (byte)maccode, (byte)maccode,
                (byte)maccode, (byte)maccode, (byte)maccode);

            return g.ToString();
        }

        /// <summary>
        /// 是否是Guid
        /// </summary>
        private static bool IsGuidByReg(string strSrc)
        {
            // Only upper-case hex digits in 8-4-4-4-12 groups match. The lower-case text that
            // Guid.ToString produces does not match.
            Regex reg = new Regex(@"^[A-F0-9]{8}(-[A-F0-9]{4}){3}-[A-F0-9]{12}$", RegexOptions.Compiled);
            return reg.IsMatch(strSrc);
        }

        /// <summary>
        ///     MD5编码
        /// </summary>
        public static string GetMD5WithString(string source)
        {
            // Hashes the UTF-8 bytes of the source and writes each digest byte as two lower-case
            // hex digits. For example, byte 0x0A becomes "0a" through PadLeft, which gives 32
            // characters for the 16-byte digest.
            var md5Hasher = new MD5CryptoServiceProvider();
            var data = Encoding.UTF8.GetBytes(source);
            var md5Data = md5Hasher.ComputeHash(data, 0, data.Length);
            md5Hasher.Clear();
            var resultMd5 = string.Empty;
            for (var i = 0; i < md5Data.Length; i++) resultMd5 += Convert.ToString(md5Data[i], 16).PadLeft(2, '0');

            // The loop already yields 32 characters for a 16-byte digest, so this pad leaves that
            // result unchanged.
            resultMd5 = resultMd5.PadLeft(32, '0');
            return resultMd5;
        }

        /// <summary>
        /// Builds the fields shared by every event. If anything throws part-way, the exception is
        /// passed to ZenveTorManager.ExceptionAction and the partly filled model is still returned,
        /// so sub-models such as UserInfo may be null.
        /// </summary>
        private ZenveTorParamModel GetStandardModel()
        {
            var standardParams = new ZenveTorParamModel();
            try
            {
                // Each UTF-16 char is cast to one byte (its low 8 bits) before Base64 encoding.
                // For example, the text "AB" gives bytes 0x41 0x42 and "QUI=". The id stays stable
                // as long as the MAC text and the app name do.
                standardParams.UserID = Convert.ToBase64String((LocalInfoReader.Instance.MACAddress + _appName)
                    .Select(v => (byte)v).ToArray());
                standardParams.ChannelName = _channelName;
                // The version string fills both the code and name fields, and the channel fills
                // three channel-related fields. SignMd5 is the hex MD5 of the app name.
                standardParams.AppInfo = new ZenveTorParamModel.AppInfoModel
                {
                    AppName = _appName,
                    AppVersionCode = _appVersion,
                    AppVersionName = _appVersion,
                    InstallSource = _channelName,
                    FirstActiveChannelName = _channelName,
                    IsGenuine = true,
                    SignMd5 = GetMD5WithString(_appName)
                };
                // The first access to LocalInfoReader.Instance runs its full WMI, registry and
                // network scan, so the first event built pays that cost.
                standardParams.UserInfo = new ZenveTorParamModel.UserInfoModel
                {
                    UserIP = LocalInfoReader.Instance.IPAddress,
                    IsVip = FactoryIsVip
                };
                // DeviceID and OAID both take the MAC text, which is the system product UUID when
                // no physical adapter was found. WMDeviceID is the text read from Guid.xml.
                standardParams.DeviceInfo = new ZenveTorParamModel.DeviceInfoModel
                {
                    DeviceID = LocalInfoReader.Instance.MACAddress,
                    OAID = LocalInfoReader.Instance.MACAddress,
                    WMDeviceID = LocalInfoReader.Instance.Guid,
                    BIOSUUID = LocalInfoReader.Instance.Uuid,
                    MachineGUID = LocalInfoReader.Instance.MachineGUID,
                    CpuId = LocalInfoReader.Instance.CpuId,
                    Category = LocalInfoReader.Instance.Category,
                    OS = LocalInfoReader.Instance.OS,
                    OSVersion = LocalInfoReader.Instance.OSVersion,
                    Language = LocalInfoReader.Instance.Language,
                    DeviceBrand = LocalInfoReader.Instance.DeviceBrand,
                    DeviceModels = LocalInfoReader.Instance.DeviceModels,
                    PhysicalMemory = LocalInfoReader.Instance.PhysicalMemory,
                    ScreenHeight = LocalInfoReader.Instance.ScreenHeight,
                    ScreenWidth = LocalInfoReader.Instance.ScreenWidth,
                    ScreenResolution = LocalInfoReader.Instance.ScreenResolution,
                    FirstInstall = _firstInstall,
                    LastUpdate = _lastUpdate
                };
                standardParams.GeoInfo = new ZenveTorParamModel.GeoInfoModel
                {
                    Zone = LocalInfoReader.Instance.TimeZone,
                    Country = LocalInfoReader.Instance.Country
                };
            }
            catch (Exception e)
            {
                // ExceptionAction may be null. In that case the exception is dropped and the
                // partly filled model is still returned.
                ZenveTorManager.ExceptionAction?.Invoke(e);
            }
            return standardParams;
        }


        public ZenveTorParamModel GetModelByLaunchEvent()
        {
            // Local time is wrapped together with its offset, so the value counts true UTC seconds
            // since 1970.
            var t = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            var modelValue = GetStandardModel();
            // session is a static Guid created once per process, so all events of one run share
            // it.
            modelValue.SessionID = session;
            modelValue.EventName = "wm_launch_event";
            modelValue.EventTime = t;
            // FirstLauch reuses the install time. The serial numbers come from the "Launch" key
            // and the shared "TotalCount" key.
            modelValue.EventParam = new WMLaunchEventParamModel
            {
                FirstInstall = _firstInstall,
                FirstLauch = _firstInstall,
                LastUpdate = _lastUpdate,
                SerialNo = DBHelper.GetUpdateSerialNo("Launch"),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };
            return modelValue;
        }

        public ZenveTorParamModel GetModelByException(Exception exception)
        {
            var stackMsg = string.Empty;
            // Walks the InnerException chain from the outermost exception inward and appends one
            // Message/Stack block per level. An exception with one inner exception gives two
            // blocks, and a null argument yields an empty ErrorMsg.
            while (exception != null)
            {
                stackMsg +=
                    "Message:" + exception.Message + " \r\n Stack:" + exception.StackTrace;
                exception = exception.InnerException;
            }

            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = "WinExceptionEvent";
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            // The serial number is converted to text for this model, and it uses the "Exception"
            // key.
            modelValue.EventParam = new WinExceptionEventParamModel
            {
                ErrorMsg = stackMsg,
                SerialNo = DBHelper.GetUpdateSerialNo("Exception").ToString(),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };
            return modelValue;
        }

        /// <summary>
        /// The page name doubles as the DBHelper serial key, so each page name has its own key.
        /// </summary>
        public ZenveTorParamModel GetModelByPageLoaded(string pageName)
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = "page_event";
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                PageURL = pageName,
                SerialNo = DBHelper.GetUpdateSerialNo(pageName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };
            return modelValue;
        }


        /// <summary>
        /// Uses the same event name and serial key as GetModelByPageLoaded for a given page, and
        /// adds the custom property.
        /// </summary>
        public ZenveTorParamModel GetModelByCustomNewProperty(string pageName, string customProperty)
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = "page_event";
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                customProperty = customProperty,
                PageURL = pageName,
                SerialNo = DBHelper.GetUpdateSerialNo(pageName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };
            return modelValue;
        }

        /// <summary>
        /// Sets neither SerialNo nor TotalCount, and the caller supplies the event name.
        /// </summary>
        public ZenveTorParamModel GetConvertFileEventProperty(string eventName, string location, string uploadKey,
            string fileName, string convertType)
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new ConvertFileEventParamModel
            {
                ConvertType = convertType,
                Location = location,
                UploadKey = uploadKey,
                FileName = fileName
            };
            return modelValue;
        }

        /// <summary>
        /// ActionType is also sent as function_name, and EventStatus as both Statue and is_like.
        /// The serial key is the event name.
        /// </summary>
        public ZenveTorParamModel GetModelByNewCustomEventProperty(string eventName, string location,
            string ActionType, string EventStatus = "", string FailReason = "")
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                Location = location,
                ActionType = ActionType,
                Statue = EventStatus,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                FailReason = FailReason,
                function_name = ActionType,
                is_like = EventStatus
            };
            return modelValue;
        }

        /// <summary>
        /// The activation time is sent as its decimal text, and no DBHelper counters are read.
        /// </summary>
        public ZenveTorParamModel ActivationReoprtProperty(long activationTime)
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = "np_callback_event";
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new ActivationEventParamModel
            {
                ActiveTime = activationTime.ToString()
            };
            return modelValue;
        }

        /// <summary>
        /// Only step_name is set, and no counters are read.
        /// </summary>
        public ZenveTorParamModel GetTransCompletReoprtProperty(string eventName, string stepName)
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                step_name = stepName
            };
            return modelValue;
        }

        /// <summary>
        /// funcValue goes to the state field only, and no counters are read.
        /// </summary>
        public ZenveTorParamModel GetTransCustomReoprtProperty(string eventName, string funcValue)
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                state = funcValue
            };
            return modelValue;
        }
        /// <summary>
        /// pagesNum is "-1" when the caller passes no page count. The serial key is the event name.
        /// </summary>
        public ZenveTorParamModel GetModelByTransPagesEventProperty(string eventName, string location,
            string ActionType, string pagesNum = "-1")
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                Location = location,
                ActionType = ActionType,
                PagesNum = pagesNum,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };
            return modelValue;
        }


        /// <summary>
        /// The serial key is the event name, and the statue argument fills Statue.
        /// </summary>
        public ZenveTorParamModel GetModelByLoginEventProperty(string eventName, string location, string statue)
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                Statue = statue,
                Location = location,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };
            return modelValue;
        }


        /// <summary>
        /// The isVip argument fills the event parameters, while UserInfo.IsVip still comes from
        /// FactoryIsVip.
        /// </summary>
        public ZenveTorParamModel GetModelByVipEventProperty(string eventName, string actionType, int launchDays,
            int launchTimes, bool isRenewal, bool paidSucc, bool isVip, string vipSource, string purchaseContent = "")
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            // IsNewUser is true when launchDays is 1 or less (for example 0 or 1) and false from 2
            // up.
            modelValue.EventParam = new PurchaseVipEventParamModel
            {
                ActionType = actionType,
                LaunchDays = launchDays,
                LaunchTimes = launchTimes,
                IsNewUser = launchDays > 1 ? false : true,
                IsVip = isVip,
                IsRenewal = isRenewal,
                VipSource = vipSource,
                PaidSucc = paidSucc,
                PurchaseContent = purchaseContent,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };
            return modelValue;
        }


        /// <summary>
        /// Reuses the VIP parameter model with launch figures only. ActionType, IsNewUser and the
        /// purchase fields are not set here.
        /// </summary>
        public ZenveTorParamModel GetModelByLaunchEventProperty(string eventName, int launchDays,
            int launchTimes, bool isVip)
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PurchaseVipEventParamModel
            {
                LaunchDays = launchDays,
                LaunchTimes = launchTimes,
                IsVip = isVip,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount")
            };
            return modelValue;
        }


        /// <summary>
        /// 特殊自定义埋点
        /// </summary>
        public ZenveTorParamModel GetSpecialCustomEventLoaded(string eventName, string name)
        {
            // Returns null for a null or empty event name, so callers must check the result before
            // sending.
            if (String.IsNullOrEmpty(eventName))
            {
                return null;
            }
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();

            // The serial key here is name, not eventName.
            modelValue.EventParam = new PageEventParamModel
            {
                PageURL = name,
                SerialNo = DBHelper.GetUpdateSerialNo(name),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
            };
            return modelValue;
        }


        /// <summary>
        /// 自定义埋点
        /// </summary>
        public ZenveTorParamModel GetCustomEventParam(string eventName, Dictionary<string, string> dict)
        {
            // Returns null for a null or empty event name. Otherwise the dictionary is sent as
            // CustomDict, with the event name as the serial key.
            if (String.IsNullOrEmpty(eventName))
            {
                return null;
            }
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();

            modelValue.EventParam = new PageEventParamModel
            {
                CustomDict = dict,
                SerialNo = DBHelper.GetUpdateSerialNo(eventName),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
            };
            return modelValue;
        }
        /// <summary>
        /// Vip访问
        /// </summary>
        public ZenveTorParamModel GetVipBackPurchase(string purchaseSource, bool IsVip, bool suc, string purchaseContent)
        {
            // Uses a fixed event name and reads only the "TotalCount" counter.
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = "Vip访问";
            // An empty purchaseContent falls back to purchaseSource.
            if (string.IsNullOrEmpty(purchaseContent))
            {
                purchaseContent = purchaseSource;
            }
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            // Days treats the stored times as milliseconds. For example, a gap of 172,800,000
            // gives 172800000/86400 = 2000, then 2000/1000 = 2, and integer division drops any
            // part of a day. The VIP and purchase flags are sent as fixed Chinese text values.
            modelValue.EventParam = new PurchaseEventParamModel
            {
                PurchaseSource = purchaseSource,
                PurchaseContent = purchaseContent,
                IsVip = IsVip ? "是" : "否",
                Purchased = suc ? "购买" : "未购买",
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                Days = (_lastUpdate - _firstInstall) / 86400 / 1000
            };
            return modelValue;
        }

        /// <summary>
        /// 功能限制埋点
        /// </summary>
        /// <param name="ActionType">功能名称</param>
        /// <param name="Source">禁用位置</param>
        public ZenveTorParamModel GetFuncLimitTrack(string ActionType, string Source, string eventName)
        {
            // Sets only TotalCount and no SerialNo. The caller supplies the event name.
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                Source = Source,
                ActionType = ActionType
            };
            return modelValue;
        }

        /// <summary>
        /// 功能转化完成率
        /// </summary>
        /// <param name="eventName">Event Name</param>
        /// <param name="ActionType">Function Name</param>
        /// <param name="Source">触发页面</param>
        public ZenveTorParamModel FuncTranCompletionRate(string eventName, string ActionType, string Source, Dictionary<string, string> dict)
        {
            // Same shape as GetFuncLimitTrack, plus the caller's dictionary in CustomDict.
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = eventName;
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                Source = Source,
                ActionType = ActionType,
                CustomDict = dict
            };
            return modelValue;
        }


        /// <summary>
        /// 登录转换追踪
        /// 1.功能来源追踪
        /// 2.登录方式比例
        /// 3.登录失败原因统计
        /// </summary>
        public ZenveTorParamModel GetLoginTrack(string ActionType, string Statue, string FailReason, string Source)
        {
            // The event name is fixed, so all login outcomes share one name and differ by
            // ActionType, Statue and FailReason.
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = "登录";
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                Source = Source,
                ActionType = ActionType,
                FailReason = FailReason,
                Statue = Statue
            };
            return modelValue;
        }

        /// <summary>
        /// 购买事件
        /// </summary>
        public ZenveTorParamModel GetModelByPurchase(PurchaseEventParamModel.PurchaseCategory category, int amount,
            string unit, string channel, string orderNo, bool suc, string purchaseSource, string purchaseContent = "")
        {
            var modelValue = GetStandardModel();
            // GetStandardModel returns a model whose UserInfo is null if it failed early, and this
            // try keeps the purchase event going in that case. On success, the user is reported as
            // VIP for this event only.
            try
            {
                modelValue.UserInfo.IsVip = suc;
            }
            catch (Exception)
            {

            }
            if (string.IsNullOrEmpty(purchaseContent))
            {
                purchaseContent = purchaseSource;
            }
            modelValue.SessionID = session;
            modelValue.EventName = "purchase";
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            // PurchaseLength is the enum member name of category. PurchaseTime is always 1 and
            // PurchaseType is always "normal", while PurchaseState is "success" or "cancel". The
            // serial key is "Purchase".
            modelValue.EventParam = new PurchaseEventParamModel
            {
                PurchaseAmount = amount,
                PurchaseUnit = unit,
                PurchaseMode = channel,
                PurchaseTime = 1,
                PurchaseSource = purchaseSource,
                PurchaseLength = category.ToString(),
                PurchaseState = suc ? "success" : "cancel",
                PurchaseType = "normal",
                PurchaseOrder = orderNo,
                InstallTime = _firstInstall,
                LastUpdateTime = _lastUpdate,
                SerialNo = DBHelper.GetUpdateSerialNo("Purchase"),
                TotalCount = DBHelper.GetUpdateSerialNo("TotalCount"),
                PurchaseContent = purchaseContent
            };

            return modelValue;
        }

        /// <summary>
        /// The fixed event name "Button_click" is also the serial key, and no TotalCount is read.
        /// </summary>
        public ZenveTorParamModel GetButton_Click_CustomEventProperty(string location,
            string ActionType, string statues = "")
        {
            var modelValue = GetStandardModel();
            modelValue.SessionID = session;
            modelValue.EventName = "Button_click";
            modelValue.EventTime = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
            modelValue.EventParam = new PageEventParamModel
            {
                Location = location,
                ActionType = ActionType,
                SerialNo = DBHelper.GetUpdateSerialNo("Button_click"),
                Statue = statues
            };

            return modelValue;
        }
    }
}
