/*
 * Queues telemetry events and uploads them as gzip-compressed JSON over HTTP POST from one
 * background thread. Post and FunctionSendPost enqueue under lockObj and signal autoReset.
 * PostJsonString takes one message at a time, waits when the queue is empty, and gives each
 * message to a Task that tries Send up to three times. Messages that fail on their first send are
 * stored through DBHelper. The constructor requeues stored failures as ReSend, so a later success
 * deletes them. Send stamps the current VIP flag, kept up to date by a Messenger "TrackVip"
 * registration, into each message's user info just before upload.
 */
using Newtonsoft.Json;
using ZenveTor.MsgModels;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using GalaSoft.MvvmLight.Messaging;

namespace ZenveTor.Utils
{
    public class PostClient
    {
        /// <summary>
        /// Guards objMsg, which is touched both by callers enqueuing and by the post thread
        /// dequeuing.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// Starts signaled, so the first WaitOne returns at once. Several Set calls made while the
        /// thread is busy count as one signal. That is enough, because the loop keeps dequeuing
        /// until the queue is empty before it waits again.
        /// </summary>
        private AutoResetEvent autoReset = new AutoResetEvent(true);
        /// <summary>
        /// FIFO of messages, each paired with the kind that decides how a send failure or success
        /// is stored.
        /// </summary>
        private Queue<Tuple<MsgKind, ZenveTorParamModel>> objMsg = new Queue<Tuple<MsgKind, ZenveTorParamModel>>();
        public Action<string, string, long> SendMsgReport;
        /// <summary>
        /// Both constants are combined with the application-data root by Utils.CreatReportSavePath
        /// into the path of the file that CoverOrSaveStringToFile overwrites.
        /// </summary>
        public const string currentReports = "ReportLocation.json"; //报告保存位置
        public const string currentReportsFoderName = "ReportLocation"; //报告保存位置
        /// <summary>
        /// Copied into UserInfo.IsVip of each message at send time, so the uploaded flag is the
        /// value when sent, not when queued.
        /// </summary>
        public bool ChangeVip { get; set; }
        /// <summary>
        /// 正式
        /// </summary>
        private const string url = "https://warehouse.example";
        /// <summary>
        /// 测试
        /// </summary>
        private const string url1 = "http://203.0.113.37";
        /// <summary>
        /// Appended to the base address by RestRequest to form the upload endpoint.
        /// </summary>
        private const string api = "/api/log/gzip/receive";
        /// <summary>
        /// Created on first access of Instance. The constructor is public too, and every instance
        /// starts its own post thread.
        /// </summary>
        public static PostClient Instance => instance ?? (instance = new PostClient());
        private static PostClient instance;

        private Thread postThread;
        /// <summary>
        /// Each constructed instance requeues the stored failures and starts a dedicated background
        /// sender.
        /// </summary>
        public PostClient()
        {
            try
            {
                // A failure while reading or deserializing stored strings is swallowed here, so
                // the post thread still starts.
                try
                {
                    // Stored strings are deserialized and enqueued as ReSend before the thread
                    // starts, so they go out ahead of any event posted to this instance.
                    var dbs = DBHelper.GetUploadFailStringForToday();
                    if (dbs.Length > 0)
                    {
                        foreach (var item in dbs)
                        {
                            lock (lockObj)
                            {
                                var resend = JsonConvert.DeserializeObject<ZenveTorParamModel>(item);
                                objMsg.Enqueue(new Tuple<MsgKind, ZenveTorParamModel>(MsgKind.ReSend, resend));
                            }
                        }
                    }
                }
                catch {}
                // IsBackground lets the process exit without waiting for this endless loop.
                postThread = new Thread(PostJsonString)
                {
                    IsBackground = true,
                    Name = "PostThread"
                };
                postThread.Start();

                // Any bool sent through the default Messenger with the token "TrackVip" lands in
                // ChangeUserInfoVip.
                Messenger.Default.Register<bool>(this, "TrackVip", ChangeUserInfoVip);
            }
            catch (Exception)
            {
            }
        }

        public void ChangeUserInfoVip(bool isVip)
        {
            ChangeVip = isVip;
        }
        /// <summary>
        /// Enqueues obj and, when isSendPublicEvent is true, may enqueue a second derived event
        /// through PostPublicEvent. Exceptions are swallowed, so a failed post is silent.
        /// </summary>
        public void Post(ZenveTorParamModel obj, bool isSendPublicEvent = true)
        {
            try
            {
                lock (lockObj)
                {
                    var msgKind = MsgKind.FirstSend;
                    // Example: EventName "page_event" with a PageEventParamModel whose PageURL is
                    // "Health" becomes a Health message. A Health message is never stored on
                    // failure nor deleted on success. Every other message is FirstSend.
                    if (obj.EventName == "page_event")
                    {
                        var param = obj.EventParam as PageEventParamModel;
                        if (param != null && param.PageURL == "Health")
                        {
                            msgKind = MsgKind.Health;
                        }
                    }
                    objMsg.Enqueue(new Tuple<MsgKind, ZenveTorParamModel>(msgKind, obj));
                    // Wakes the post thread; called while still holding the lock, so the new item
                    // is already in the queue when the thread runs.
                    autoReset.Set();
                }
                // Runs outside the lock; FunctionSendPost takes lockObj itself when it enqueues
                // the derived event.
                if (isSendPublicEvent) { PostPublicEvent(obj); }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 传入的是公共事件
        /// </summary>
        /// <param name="obj"></param>
        public void PostPublicEvent(ZenveTorParamModel obj)
        {
            try
            {
                // Exact type comparison, so subclasses such as AppLaunchEventParamModel and
                // PurchaseVipEventParamModel do not enter this branch even though they derive from
                // PageEventParamModel. A null EventParam throws here, the catch swallows it, and
                // nothing is posted.
                if (obj.EventParam.GetType() == typeof(PageEventParamModel))
                {
                    var param = obj.EventParam as PageEventParamModel;
                    if (param != null)
                    {
                        // Heartbeat pages produce no derived event; the heartbeat itself was
                        // already queued by Post.
                        if (!string.IsNullOrEmpty(param.PageURL) && param.PageURL.Equals("Health"))
                        {
                            return;  //不统计健康心跳页面
                        }

                        var location = param.Location;
                        var eventName = param.ActionType;
                        // The factory builds a separate ZenveTorParamModel that is queued as its
                        // own message. FunctionSendPost does not call PostPublicEvent again, so
                        // there is no further derivation.
                        var objParam = BelviLixParamFactory.Instance.GetButton_Click_CustomEventProperty(location, eventName, param.Statue);
                        FunctionSendPost(objParam);
                    }
                }
                //付费成功 or 失败
                if (obj.EventParam.GetType() == typeof(PurchaseVipEventParamModel))
                {
                    // Events carrying this launch name produce no derived purchase event.
                    if (!"应用启动".Equals(obj.EventName))
                    {
                        var param = obj.EventParam as PurchaseVipEventParamModel;
                        if (param != null)
                        {
                            var action = param.VipSource;//购买VIP场景
                            // The same VipSource value leads to one of two event names, depending
                            // only on PaidSucc.
                            var eventName = param.PaidSucc ? "购买成功" : "购买失败";
                            var objParam = BelviLixParamFactory.Instance.GetButton_Click_CustomEventProperty(action, eventName, param.Statue);
                            FunctionSendPost(objParam);
                        }
                    }
                }
                return;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Classifies and enqueues exactly as Post does, but never derives a public event, which is
        /// why PostPublicEvent uses it for the events it builds.
        /// </summary>
        public void FunctionSendPost(ZenveTorParamModel obj)
        {
            try
            {
                lock (lockObj)
                {
                    var msgKind = MsgKind.FirstSend;
                    if (obj.EventName == "page_event")
                    {
                        var param = obj.EventParam as PageEventParamModel;
                        if (param != null && param.PageURL == "Health")
                        {
                            msgKind = MsgKind.Health;
                        }
                    }
                    objMsg.Enqueue(new Tuple<MsgKind, ZenveTorParamModel>(msgKind, obj));
                    autoReset.Set();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Decides the storage rule after sending. A ReSend that succeeds is deleted from the
        /// store. A FirstSend that fails all three attempts is stored. Health is never stored or
        /// deleted.
        /// </summary>
        public enum MsgKind
        {
            /// <summary>
            /// 首次上报后，当天网络问题，导致发送失败，需要继续发送
            /// </summary>
            ReSend,
            /// <summary>
            /// 当前产生，首次发送
            /// </summary>
            FirstSend,
            /// <summary>
            /// 心跳
            /// </summary>
            Health
        }

        /// <summary>
        /// Endless consumer loop on the post thread; it returns only when the process ends.
        /// </summary>
        private void PostJsonString()
        {
            while (true)
            {
                ZenveTorParamModel sendMsg = null;
                var msgKind = MsgKind.FirstSend;
                lock (lockObj)
                {
                    // Only the dequeue happens under the lock; sending happens outside it, so
                    // callers are not blocked during HTTP requests.
                    if (objMsg.Count > 0)
                    {
                        var ms = objMsg.Dequeue();
                        sendMsg = ms.Item2;
                        msgKind = ms.Item1;
                    }
                }

                if (sendMsg != null)
                {
                    // The loop does not wait for this task, so several messages can be in flight
                    // at once and finish out of order. sendMsg and msgKind are declared inside the
                    // loop body, so each task captures its own pair.
                    Task.Run(() =>
                    {
                        bool suc = false;
                        // The stored copy is matched by its JSON text as read back, before Send
                        // stamps the current VIP flag onto the model.
                        string storedMsg = JsonConvert.SerializeObject(sendMsg);
                        // Up to three attempts with no pause between them. With the 10000 ms
                        // client timeout, a message that times out every time can take about 30
                        // seconds before it is given up.
                        for (int i = 0; i < 3; i++)
                        {
                            suc = Send(sendMsg);
                            if (suc) { break; }
                        }
                        // A ReSend that fails again is neither deleted nor re-added, so it stays
                        // in the store as it was.
                        if (suc && msgKind == MsgKind.ReSend)
                        {
                            //本次发送的是上次需要重新发送的消息,发送成功，需要删除
                            DBHelper.DeleteUploadFailString(storedMsg);
                        }
                        // A FirstSend that succeeds needs no storage; only a failure after all
                        // attempts is recorded.
                        if (!suc && msgKind == MsgKind.FirstSend)
                        {
                            // Serialized after Send has run. When UserInfo was present, the stored
                            // JSON already carries the IsVip and Type values that Send wrote.
                            DBHelper.SetUploadFailString(JsonConvert.SerializeObject(sendMsg));
                        }
                    });
                }

                else
                {
                    // Blocks only when the queue was empty; the next enqueue's Set releases it.
                    autoReset.WaitOne();
                }
            }
        }
        /// <summary>
        /// Returns true only when the server answers 200 with no error. It returns false without
        /// any network call when UserInfo is null, so such a FirstSend message ends up stored.
        /// Every failure is reported through ZenveTorManager.ExceptionAction and never thrown.
        /// </summary>
        private bool Send(ZenveTorParamModel msg)
        {
            var success = false;
            try
            {
                if (msg.UserInfo == null)
                {
                    return false;
                }
                // Overwrites any caller-supplied values, and the change stays on the queued
                // object, so later serializations see it too.
                msg.UserInfo.IsVip = ChangeVip;  
                msg.UserInfo.Type = "b";
                
                // A new client is built for every attempt.
                var client = new RestClient(url);
                // Timeout in milliseconds, so 10000 is 10 seconds per attempt.
                client.Timeout = 10000;
                // Transport and HTTP errors come back in the response instead of as exceptions,
                // and the status checks below judge them.
                client.ThrowOnAnyError = false;
                var request = new RestRequest(api);

                // The map is looked up by the property name "UserInfo". The UserAngle entries are
                // merged into it before the keys are changed by ChangeDicKey.
                var dict = msg.ObjectToMap(false);
                var userAngle = BelviLixParamFactory.UserAngle;

                dict.TryGetValue("UserInfo", out var userInfo);
                // A JSON round trip turns the user-info object into a plain dictionary so the
                // extra entries can be added to it.
                var userInfoMap = JsonConvert.DeserializeObject<Dictionary<string,object>>(JsonConvert.SerializeObject(userInfo));
                userInfoMap.AddRange(userAngle);
                dict["UserInfo"] = userInfoMap;

                dict.ChangeDicKey();

                // The payload string is captured here, before CoverOrSaveStringToFile changes
                // dict. Moving that call above this line would upload the rewritten UnInstall
                // event instead of the real one.
                var dataString = JsonConvert.SerializeObject(dict);// 本来只是配置是先产生json字符 用作检查
                Trace.WriteLine("PDFConverter:\r\n" + dataString);
                // Mutates dict by replacing its "ep" and "en" entries; the upload still uses
                // dataString, which was serialized just before.
                CoverOrSaveStringToFile(dict);

                // Sent as a multipart file part named "body" with an empty file name, holding the
                // gzip bytes of the UTF-8 JSON.
                request.AddFileBytes("body", GZipCompressString(dataString), "", "multipart/form-data");
                var ret = client.Execute<object>(request, Method.POST);
                // All four conditions must hold. A completed request with a non-200 status, or a
                // 200 that carries an error message, counts as a failure.
                if (ret.ResponseStatus == ResponseStatus.Completed && ret.StatusCode == System.Net.HttpStatusCode.OK &&
                    ret.IsSuccessful && string.IsNullOrEmpty(ret.ErrorMessage))
                {
                    success = true;
                }
                else
                {
                    // Wraps the response error text in a new exception; the text can be empty when
                    // the failure is only a non-OK status.
                    ZenveTorManager.ExceptionAction?.Invoke(new Exception(ret.ErrorMessage));
                }
            }
            catch (Exception ex)
            {
                ZenveTorManager.ExceptionAction?.Invoke(ex);
            }
            return success;
        }


        /// <summary>
        /// Returns null for a null or empty string. Otherwise it UTF-8 encodes the text and gzips
        /// it; for example "abc" becomes 3 bytes before compression.
        /// </summary>
        public static byte[] GZipCompressString(string rawString)
        {
            if (string.IsNullOrEmpty(rawString) || rawString.Length == 0)
            {
                return null;
            }
            else
            {
                return Compress(Encoding.UTF8.GetBytes(rawString));
            }
        }

        /// <summary>
        /// GZip压缩
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static byte[] Compress(byte[] rawData)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen is true, so disposing the GZipStream flushes the final gzip block and
                // footer without closing ms.
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    zip.Write(rawData, 0, rawData.Length);
                }
                // Read only after the inner using has ended; reading inside it could miss the data
                // still buffered in the compressor.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes the latest payload to a fixed report file, overwriting the previous contents each
        /// time. The event name is replaced with "UnInstall" and the parameters with a single
        /// last_update timestamp. Any error is swallowed.
        /// </summary>
        public static void CoverOrSaveStringToFile(Dictionary<string, object> dict)
        {
            try
            {
                // Local time with hyphens in the time part, so the value has no colons.
                var updateTime = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                Dictionary<string, string> dicObj = new Dictionary<string, string>()
                {
                    { "last_update",updateTime }
                };

                // Remove first so Add cannot throw when the key is already present; Remove does
                // nothing when it is absent.
                dict.Remove("ep");
                dict.Add("ep", dicObj);

                dict.Remove("en");
                dict.Add("en", "UnInstall");

                var json = JsonConvert.SerializeObject(dict);

                // Builds the path under the application-data root; this also creates the report
                // folder when it is missing.
                Utils.TxtFileOverwrite(Utils.CreatReportSavePath(currentReports, currentReportsFoderName), json);
            }
            catch (Exception)
            {
            }
        }
    }
}
