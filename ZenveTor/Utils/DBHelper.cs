/*
 * Keeps small persistent records in a LiteDB file inside a subfolder of the user's
 * application-data folder: failed-upload messages, a first-install timestamp and per-name counters
 * that restart each day. The static constructor fixes the folder and file names and creates the
 * subfolder before any method runs. Every method opens its own LiteDatabase, does one short read
 * or write and disposes it, all inside a lock on one shared object, so concurrent calls in this
 * process run one at a time. Message and counter dates come from EnvironmentHelper's UTC+8 clock,
 * so "today" changes at midnight UTC+8.
 */
using LiteDB;
using System;
using System.IO;
using System.Linq;

namespace ZenveTor.Utils
{
    public class DBHelper
    {
        private static string AppName;
        private static string DBName;

        private static string savePath;




        private static object DBLocker;

        static DBHelper()
        {
            AppName = "DllRepair";
            DBName = "TorlavexAnalysis.db";
            savePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create);


            DBLocker = new object();

            // Every method opens its database file inside this subfolder, so it is created here
            // once, when the type is first used.
            if (!Directory.Exists(savePath + "/" + AppName))
            {
                Directory.CreateDirectory(savePath + "/" + AppName);
            }


        }




        /// <summary>
        /// 获取今天上传失败的记录
        /// </summary>
        /// <returns></returns>
        public static string[] GetUploadFailStringForToday()
        {
            lock (DBLocker)
            using (var db = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
            {
                var col = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                // Only the date part is compared, so a message stored at 23:59 UTC+8 stops
                // counting as today one minute later.
                var result = col.Find(x => x.CreateTime.Date == EnvironmentHelper.GetBeijingTimeNow.Date);

                // With no match the result is an empty array, never null.
                if (result.Count() > 0)
                {
                    return result.Select(v => v.Msg).ToArray();
                }
                return new string[] { };
            }
        }

        public static long GetFirstLauchTime()
        {
            long time;
            // The read-then-insert holds DBLocker, like the write methods.
            lock (DBLocker)
            using (var db = new LiteDatabase($@"{savePath}/{AppName}/{DBName}"))
            {
                var con = db.GetCollection<Config>("Config");
                // The record is written once, on the first call; every later call returns that
                // same stored value.
                var firstInstall = con.FindOne(v => v.Name == "FirstInstall");
                if (firstInstall == null)
                {

                    // The time is stored as whole Unix seconds in decimal text and parsed back
                    // into a long below.
                    firstInstall = new Config { Name = "FirstInstall", Value = new DateTimeOffset(DateTime.Now.ToUniversalTime()).ToUnixTimeSeconds().ToString() };
                    con.Insert(firstInstall);
                }
                time = long.Parse(firstInstall.Value);
            }
            return time;

        }

        public static void SetUploadFailString(string msg)
        {
            lock (DBLocker)
            {
                using (var db = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
                {
                    var col = db.GetCollection<UploadFailMsg>("UploadFailMsg");

                    UploadFailMsg temp = new UploadFailMsg { GUID = Guid.NewGuid().ToString(), Msg = msg, CreateTime = EnvironmentHelper.GetBeijingTimeNow };

                    col.Insert(temp);
                }

            }


        }

        /// <summary>
        /// 删除上传失败的记录
        /// </summary>
        /// <param name="msg"></param>
        public static void DeleteUploadFailString(string msg)
        {
            lock (DBLocker)
            {
                using (var db = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
                {
                    var col = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                    // FindOne removes just the first record whose text matches, so a message
                    // stored twice needs two calls to clear.
                    var entity = col.FindOne(v => v.Msg == msg);
                    if (entity != null)
                    {
                        col.Delete(entity.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a per-name counter that climbs within one UTC+8 day and restarts at zero on a
        /// new day: the first call for a name returns 0, two more calls that day return 1 and 2,
        /// and the first call on a later day returns 0 again and records that day.
        /// </summary>
        public static int GetUpdateSerialNo(string name)
        {

            try
            {
                lock (DBLocker)
                {
                    using (var db = new LiteDatabase(savePath + "\\" + AppName + "\\" + DBName))
                    {
                        var col = db.GetCollection<IncreaseNo>("IncreaseNo");

                        var obj = col.FindOne(v => v.Name == name);
                        if (obj == null)
                        {
                            col.Insert(new IncreaseNo() { Name = name, Value = 0, RecordDate = EnvironmentHelper.GetBeijingTimeNow });
                            return 0;
                        }
                        else
                        {
                            if (obj.RecordDate.Date == EnvironmentHelper.GetBeijingTimeNow.Date)
                            {
                                obj.Value++;
                                col.Update(obj);
                                return obj.Value;
                            }
                            else
                            {
                                obj.Value = 0;
                                obj.RecordDate = EnvironmentHelper.GetBeijingTimeNow;
                                col.Update(obj);
                                return 0;
                            }

                        }
                    }
                }

            }
            catch (Exception)
            {
                // Any exception, from opening the file or from the query, gives 0, the same value
                // a fresh counter returns.
                return 0;
            }




        }

        class UploadFailMsg
        {
            public int Id { get; set; }
            public string GUID { get; set; }
            public string Msg { get; set; }

            public DateTime CreateTime { get; set; }
        }

        class Config
        {
            public int id { get; set; }
            public string Name { get; set; }

            public string Value { get; set; }
        }

        class IncreaseNo
        {
            public int Id { get; set; }
            public string Name { get; set; }

            public int Value { get; set; }

            public DateTime RecordDate { get; set; }

        }
    }
}
