/*
 * Assigns this install a lasting group name for each remotely configured experiment and loads
 * price settings from remote JSON. ABRouleConfig downloads the experiment JSON to locationPath,
 * and downLoadOver passes it once per test file name to analyticalData, which finds the matching
 * JSON key and hands an ABTestModel to roleAssignments. That method reuses a stored role or draws
 * one by weight in configeRoluTraffic, applies platform overrides, sets a UserAccountHelper
 * property and writes the role to a per-test text file. GetUserRole and HeaderDic read those files
 * later and fall back to a bundled JSON copy when a file is missing or empty. Two price downloads
 * use the same download-then-parse steps, and four static helpers save and read scan and repair
 * text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO; 
using System.Linq;
using System.Net; 
using DLLErrorRepairCommon.Utils;
using System.Text;
using TorlaVex.Common.Enums; 
using GalaSoft.MvvmLight.Messaging;
using DLLErrorRepairCommon.Configs;

namespace DLLErrorRepairCommon.ABTest
{
    /// <summary>
    /// Paths, file names and URLs are static and shared by every instance, while the Random and the
    /// work methods belong to an instance; the static entry points create a new instance to reach
    /// them.
    /// </summary>
    public class ABTest
    {
        /// <summary>
        /// Source of the experiment JSON, which ABRouleConfig downloads into locationPath.
        /// </summary>
        public static string url = "https://config.example/pc-config/dll/DLLRepair-ABTest.json";
        /// <summary>
        /// Price JSON downloaded by DynamicPriceDown; analyticalPriceData reads two fixed keys from
        /// it.
        /// </summary>
        public static string price_url = "https://feedback.example/DLLRepair-ABPriceTest.json";
        /// <summary>
        /// Price JSON downloaded by OtherDynamicPriceDown; OtheranalyticalPriceData looks it up by
        /// the current platform's enum name.
        /// </summary>
        public static string otherPrice_url = "https://feedback.example/DLLRepair-Plat-ABPriceTest.json";
        /// <summary>
        /// Starts empty and is set by every constructor call. downLoadOver reads it, so it already
        /// holds a path whenever an instance method runs.
        /// </summary>
        public static string locationPath = "";
        /// <summary>
        /// Local copies of the two price downloads. Their paths are built once, when the type is
        /// first used.
        /// </summary>
        public static string dynamicLocationPath = PathUtils.CreatUserRoleFilePath("ABPriceTest.json", "ABTest");
        public static string otherdynamicLocationPath = PathUtils.CreatUserRoleFilePath("ABOtherPriceTest.json", "ABTest");

        /// <summary>
        /// Text files for the last scan and repair records. The Save methods overwrite them whole.
        /// </summary>
        public static string ScanLocationPath = PathUtils.CreatScanFilePath("scanLocation.txt", "sys_scan");
        public static string RepairLocationPath = PathUtils.CreatScanFilePath("repairLocation.txt", "sys_scan");


        /// <summary>
        /// Each file-name constant selects one branch in analyticalData, where it is paired with a
        /// JSON key, and one property in roleAssignments. The key equals the name without .txt,
        /// except for this one, which is read from abUserRole.
        /// </summary>
        public static string userRoleFileName = "ABTestUserRole.txt";
        public static string PDFEditRoleName = "abPDFEdit.txt";
        public static string TransAPIRoleName = "abTransAPIRole.txt";
        public static string DoubleElevenName = "doubleEleven.txt";
        public static string TrialRoleName = "abTrialRole.txt";
        public static string AnniversaryRoleName = "anniversaryRole.txt";
        public static string ABNewVIPRoleName = "abNewVIP.txt";
        public static string ABNewVIPSEMRoleName= "abNewVIPSEM.txt";
        public static string LYOneDayVipRoleName = "abLYOneDayVipRole.txt";
        public static string NewLYOneDayVipRoleName = "abNewLYOneDayVipRole.txt";
        public static string LYPriceTestRoleName = "abLYPriceTestRole.txt";
        public static string AlipaySubscriptionTestRoleName = "abAlipaySubscriptionTestRole.txt";
        public static string LY618ActivityTestRoleName = "abLY618ActivityTestRole.txt";

        public static string BlindBoxActivityTestRoleName = "abBlindBoxActivityTestRole.txt";
        public static string QH360ConvertLimitNumTestRoleName= "abQH360ConvertLimitNumTestRole.txt";
        public static string ConversionPreviewTestRoleName = "abConversionPreviewTestRole.txt";
        public static string ConversionResultPreviewTestRoleName = "abConversionResultPreviewTestRole.txt";
        public static string IsLimitedTimeBuyPermanentVip = "abIsLimitedTimeBuyPermanentVip.txt";
        public static string WeekVipTestRoleName = "abWeekSubscribeVipTestRole.txt";
        public static string QuarterlyAnnualVipTestRoleName = "abQuarterlyAnnualVipTestRole.txt";
        public static string IsPopFreeTimeRunOutTip = "abIsPopFreeTimeRunOutTip.txt";
        public static string UninstallCoupons = "abUninstallCoupons.txt";


        /// <summary>
        /// Folder that holds every per-test role file. roleAssignments writes to it and GetUserRole
        /// reads from it, so a new name here makes all stored roles unreachable and they are drawn
        /// again.
        /// </summary>
        public static string userRoleFoderName = "ABTestRoleFile";
        public static string NewVipWindow = "abNewVipWindow.txt";
        public static string GiftAccelerator = "abGiftAccelerator.txt";
        public static string DirectEnterVip = "abDirectEnterVip.txt";
        public static string NoLogin = "abNoLogin.txt";
        public static string HWOneTimeFree = "abHWOneTimeFree.txt";
        public static string BackhaulTiming = "abBackhaulTiming.txt";
        public static string BackhaulRatio = "abBackhaulRatio.txt";

        /// <summary>
        /// These hold the same strings as ABNewVIPRoleName and ABNewVIPSEMRoleName, so either name
        /// of a pair selects the same analyticalData branch and the same UserAccountHelper
        /// property.
        /// </summary>
        public static string ABNewVIPRatio = "abNewVIP.txt";
        public static string ABNewVIPSEMRatio = "abNewVIPSEM.txt";
        public static string ABDllNewVIPSEMRatio = "abDLLNewVIPSEM.txt";
        public static string ABDllLYThemRatio = "abDLLQHLYThem.txt";
        /// <summary>
        /// Builds a new array on each read. HeaderDic walks it in this order and appends .txt to
        /// each entry to get the role file name, so every entry must match one of the file-name
        /// constants above.
        /// </summary>
        public  string[] TestNameArray
        {
            get
            {
                return new String[] {
                    "abBackhaulRatio", "abBackhaulTiming","abNewVipWindow", "abGiftAccelerator", "abDirectEnterVip", "abNoLogin", "abHWOneTimeFree","abNewVIP",  "abNewVIPSEM" ,"abDLLNewVIPSEM","abDLLQHLYThem"
                };
            }
        } 
        /// <summary>
        /// Rewrites the shared static path on every construction. The value never changes, so the
        /// many temporary instances built by the static helpers leave it the same.
        /// </summary>
        public ABTest()
        {
            locationPath = PathUtils.CreatUserRoleFilePath("DllRepair-ABTest.json", "ABTest");
        }
       
        /// <summary>
        /// Returns the stored role for one test file, or the role worked out from the bundled JSON
        /// when no stored role exists; see NoRoleAssigned.
        /// </summary>
        public static string GetLocationABRole(string fileName)
        {
            return GetUserRole(fileName);
        }

        /// <summary>
        /// One generator per instance, used only by configeRoluTraffic. Each static helper builds a
        /// new instance and so gets a fresh Random.
        /// </summary>
        Random random = new Random();
        /// <summary>
        /// 下载云端配置文件
        ///    分配角色、生成角色文件
        /// </summary>
        public void ABRouleConfig()
        {

            // Passes the static url and locationPath into DownloadFile, which saves the JSON and
            // then assigns every role in the same call.
            DownloadFile(url, locationPath);

        }
        /// <summary>
        /// The parameters hide the static fields with the same names. downLoadOver still reads the
        /// static locationPath, so the file it parses is the one just written only when the caller
        /// passes that path, as ABRouleConfig does.
        /// </summary>
        public void DownloadFile(string url, string locationPath)
        {
            try
            {
                using HttpWebResponse respone = (HttpWebResponse)HttpWebRequest.Create(url).GetResponse();
                using Stream st = respone.GetResponseStream();
                using Stream so = new FileStream(locationPath, FileMode.Create);

                // Copies the response in 2 KB chunks until Read returns 0 at the end of the
                // stream. FileMode.Create empties any previous copy first.
                byte[] by = new byte[1024 * 2];
                int osize = st.Read(by, 0, by.Length);
                while (osize > 0)
                {
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, by.Length);
                }
                // Roles are assigned only after the whole body has been copied. If the request or
                // the copy throws, downLoadOver is skipped for this run and the role files from
                // earlier runs stay as they were.
                so.Close();
                st.Close();
                //调角色方法;
                downLoadOver();
            }
            catch (Exception ex)
            {
                // Failures are only written to the console; callers of ABRouleConfig get no
                // signal.
                Console.WriteLine(ex.Message);
            }

        }
        /// <summary>
        ///  下载完成后读取文件进行角色分配
        /// </summary>
        public void downLoadOver()
        {
            string content;
            // After a successful DownloadFile the file exists. The bundled copy in the
            // application's ABTest folder is read only when this runs without one, and an error
            // reading that copy is not caught here.
            if (File.Exists(locationPath))
            {
                content = File.ReadAllText(locationPath);
            }
            else {
                content = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ABTest\\DllRepair-ABTest.json", Encoding.UTF8);

            }
            // Each call parses the whole JSON again and handles only the key that belongs to the
            // given file name. Tests whose key is missing keep their role file and property
            // unchanged.
            analyticalData(content, userRoleFileName);
            analyticalData(content, PDFEditRoleName);
            analyticalData(content, TransAPIRoleName);
            analyticalData(content, DoubleElevenName);
            analyticalData(content, TrialRoleName);
            analyticalData(content, AnniversaryRoleName);
            analyticalData(content, LYOneDayVipRoleName);
            analyticalData(content, NewLYOneDayVipRoleName);
            analyticalData(content, LYPriceTestRoleName);
            analyticalData(content, AlipaySubscriptionTestRoleName);
            analyticalData(content, LY618ActivityTestRoleName);
            analyticalData(content, BlindBoxActivityTestRoleName);
            analyticalData(content, QH360ConvertLimitNumTestRoleName);
            analyticalData(content, ConversionPreviewTestRoleName);
            analyticalData(content, ConversionResultPreviewTestRoleName);
            analyticalData(content, IsLimitedTimeBuyPermanentVip);
            analyticalData(content, WeekVipTestRoleName);
            analyticalData(content, QuarterlyAnnualVipTestRoleName);
            analyticalData(content, IsPopFreeTimeRunOutTip);
            analyticalData(content, UninstallCoupons);

            analyticalData(content, NewVipWindow);
            analyticalData(content, GiftAccelerator);
            analyticalData(content, DirectEnterVip);
            analyticalData(content, NoLogin);
            analyticalData(content, HWOneTimeFree);
            analyticalData(content, BackhaulTiming);
            analyticalData(content, BackhaulRatio);

            // Only one of the four VIP tests is assigned per run. The two UWP platform values
            // choose by IsDirectX, LongyiDllRepair uses the theme test, and every other platform
            // uses abNewVIP.
            if (AppSettings.Default.Platform == DataServicesPlatform.Qh360ConvertUwp || AppSettings.Default.Platform == DataServicesPlatform.Qh360LongyiUwpGift)
            {
                if (AppSettings.Default.IsDirectX)
                {
                    analyticalData(content, ABNewVIPSEMRoleName);
                }
                else { 
                    analyticalData(content, ABDllNewVIPSEMRatio);
                }
            }
            else if (AppSettings.Default.Platform == DataServicesPlatform.Qh360LongyiDllRepair)
            {
                analyticalData(content, ABDllLYThemRatio);
            }
            else
            {
                analyticalData(content, ABNewVIPRoleName);
            }
           
        }

        /// <summary>
        /// Returns the role assigned for one test, or a when the JSON has no key for that file
        /// name. The role is also stored and published as a side effect of roleAssignments. Each
        /// branch needs both its JSON key and its file-name constant, and the constants are all
        /// distinct strings, so at most one branch runs per call.
        /// </summary>
        public string analyticalData(string textContent,string fileName)
        {
            // Stays a when no branch matches. In that case nothing is written to disk, so a later
            // GetUserRole for that test parses the bundled JSON again.
            string roleName = "a";
            try
            {
                // Empty text deserializes to null and null text throws. In both cases the
                // ContainsKey call ends in the catch below and the result is a.
                Dictionary<object, object> dicConfig = JsonConvert.DeserializeObject<Dictionary<object, object>>(textContent);
                // The value under the key is serialized back to JSON and read as an ABTestModel.
                // This turns the untyped object that Json.NET produced into the typed model
                // without mapping the fields by hand.
                if (dicConfig.ContainsKey("abUserRole") && fileName.Equals(userRoleFileName))
                {
                    dicConfig.TryGetValue("abUserRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abPDFEdit") && fileName.Equals(PDFEditRoleName))
                {

                    dicConfig.TryGetValue("abPDFEdit", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                 *TransTest
                 */
                if (dicConfig.ContainsKey("abTransAPIRole") && fileName.Equals(TransAPIRoleName))
                {
                    dicConfig.TryGetValue("abTransAPIRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                *双十一
                */
                if (dicConfig.ContainsKey("doubleEleven") && fileName.Equals(DoubleElevenName))
                {
                    dicConfig.TryGetValue("doubleEleven", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }

                /* 
                 *  试用
                 */
                if (dicConfig.ContainsKey("abTrialRole") && fileName.Equals(TrialRoleName))
                {
                    dicConfig.TryGetValue("abTrialRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                 *  周年庆
                 */
                if (dicConfig.ContainsKey("anniversaryRole") && fileName.Equals(AnniversaryRoleName))
                {
                    dicConfig.TryGetValue("anniversaryRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }

                /* 
                 *  AB测试1元会员
                 */
                if (dicConfig.ContainsKey("abLYOneDayVipRole") && fileName.Equals(LYOneDayVipRoleName))
                {
                    dicConfig.TryGetValue("abLYOneDayVipRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                 *  1元会员-VIP测试
                 */
                if (dicConfig.ContainsKey("abNewLYOneDayVipRole") && fileName.Equals(NewLYOneDayVipRoleName))
                {
                    dicConfig.TryGetValue("abNewLYOneDayVipRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                 *  618永久VIP-价格测试
                 */
                if (dicConfig.ContainsKey("abLYPriceTestRole") && fileName.Equals(LYPriceTestRoleName))
                {
                    dicConfig.TryGetValue("abLYPriceTestRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                 *  支付宝-年度订阅1111会员价格-AB测试
                 */
                if (dicConfig.ContainsKey("abAlipaySubscriptionTestRole") && fileName.Equals(AlipaySubscriptionTestRoleName))
                {
                    dicConfig.TryGetValue("abAlipaySubscriptionTestRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                 *  618活动中的几个地方的测试
                 */
                if (dicConfig.ContainsKey("abLY618ActivityTestRole") && fileName.Equals(LY618ActivityTestRoleName))
                {
                    dicConfig.TryGetValue("abLY618ActivityTestRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                 *  盲盒活动用户分组测试
                 */
                if (dicConfig.ContainsKey("abBlindBoxActivityTestRole") && fileName.Equals(BlindBoxActivityTestRoleName))
                {
                    dicConfig.TryGetValue("abBlindBoxActivityTestRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                * 转换次数限制
                */
                if (dicConfig.ContainsKey("abQH360ConvertLimitNumTestRole") && fileName.Equals(QH360ConvertLimitNumTestRoleName))
                {
                    dicConfig.TryGetValue("abQH360ConvertLimitNumTestRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                 * 转换预览页上方广告位
                 */
                if (dicConfig.ContainsKey("abConversionPreviewTestRole") && fileName.Equals(ConversionPreviewTestRoleName))
                {
                    dicConfig.TryGetValue("abConversionPreviewTestRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
                  * 转换结果页上下方广告位
                  */
                if (dicConfig.ContainsKey("abConversionResultPreviewTestRole") && fileName.Equals(ConversionResultPreviewTestRoleName))
                {
                    dicConfig.TryGetValue("abConversionResultPreviewTestRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abIsLimitedTimeBuyPermanentVip") && fileName.Equals(IsLimitedTimeBuyPermanentVip))
                {
                    dicConfig.TryGetValue("abIsLimitedTimeBuyPermanentVip", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
               * 周订阅会员权限测试
               */
                if (dicConfig.ContainsKey("abWeekSubscribeVipTestRole") && fileName.Equals(WeekVipTestRoleName))
                {
                    dicConfig.TryGetValue("abWeekSubscribeVipTestRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /*
                 * 会员权限测试
                 */
                if (dicConfig.ContainsKey("abQuarterlyAnnualVipTestRole") && fileName.Equals(QuarterlyAnnualVipTestRoleName))
                {
                    dicConfig.TryGetValue("abQuarterlyAnnualVipTestRole", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                /* 
               * 免费使用时长到期试用者弹窗优化
               */
                if (dicConfig.ContainsKey("abIsPopFreeTimeRunOutTip") && fileName.Equals(IsPopFreeTimeRunOutTip))
                {
                    dicConfig.TryGetValue("abIsPopFreeTimeRunOutTip", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abUninstallCoupons") && fileName.Equals(UninstallCoupons))
                {
                    dicConfig.TryGetValue("abUninstallCoupons", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }



                if (dicConfig.ContainsKey("abNewVipWindow") && fileName.Equals(NewVipWindow))
                {
                    dicConfig.TryGetValue("abNewVipWindow", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abGiftAccelerator") && fileName.Equals(GiftAccelerator))
                {
                    dicConfig.TryGetValue("abGiftAccelerator", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abDirectEnterVip") && fileName.Equals(DirectEnterVip))
                {
                    dicConfig.TryGetValue("abDirectEnterVip", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abNoLogin") && fileName.Equals(NoLogin))
                {
                    dicConfig.TryGetValue("abNoLogin", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abHWOneTimeFree") && fileName.Equals(HWOneTimeFree))
                {
                    dicConfig.TryGetValue("abHWOneTimeFree", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abBackhaulTiming") && fileName.Equals(BackhaulTiming))
                {
                    dicConfig.TryGetValue("abBackhaulTiming", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abBackhaulRatio") && fileName.Equals(BackhaulRatio))
                {
                    dicConfig.TryGetValue("abBackhaulRatio", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                // Reached from downLoadOver through ABNewVIPRoleName, because it holds the same
                // file name as ABNewVIPRatio.
                if (dicConfig.ContainsKey("abNewVIP") && fileName.Equals(ABNewVIPRatio))
                {
                    dicConfig.TryGetValue("abNewVIP", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abNewVIPSEM") && fileName.Equals(ABNewVIPSEMRatio))
                {
                    dicConfig.TryGetValue("abNewVIPSEM", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abDLLNewVIPSEM") && fileName.Equals(ABDllNewVIPSEMRatio))
                {
                    dicConfig.TryGetValue("abDLLNewVIPSEM", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }
                if (dicConfig.ContainsKey("abDLLQHLYThem") && fileName.Equals(ABDllLYThemRatio))
                {
                    dicConfig.TryGetValue("abDLLQHLYThem", out object config);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(config));
                    roleName = roleAssignments(model, fileName);
                }

            }
            catch (Exception ex)
            {
                // A malformed document or a model that fails to deserialize gives a for this test.
                // roleAssignments is not reached, so no file is written and no property is set.
                roleName = "a";
                Console.WriteLine(ex.Message);
            }

            return roleName;
        }

        /// <summary>
        /// Works out one test's role in four steps: reuse a stored role or draw a new one, apply
        /// platform overrides, copy the result to the matching UserAccountHelper property, and
        /// overwrite the role file. It returns the final role.
        /// </summary>
        public string roleAssignments(ABTestModel model, string fileName)
        {
            string userRole = "a";
            // Only the exact string "1" turns a test on. Any other value, including null, gives a,
            // and that a is still saved at the end.
            if (model.isOpen == "1")//控制开关：若为“1”，读取代码，若为非“1”的值，归到a组 
            {
                string filePath = PathUtils.CreatUserRoleFilePath(fileName, userRoleFoderName);
                // An existing file makes the first draw permanent. Because the file is written at
                // the end even when the test is off or overridden, a later run with the test
                // switched on reads that stored a instead of drawing again.
                if (File.Exists(filePath))
                {//已经被分配到
                    userRole = File.ReadAllText(filePath);
                }
                else
                {
                    //随机显示A和B
                    string config = configeRoluTraffic(model);
                    // configeRoluTraffic already returns a when nothing is drawn, so an empty
                    // result here comes only from a config entry whose key is empty.
                    if (string.IsNullOrEmpty(config))
                    {
                        userRole = "a";
                    }
                    else
                    {
                        userRole = config;
                    }
                }
            }
            else//条件不符合归到a组
            {
                userRole = "a";
            }
            //测试管理中的强制分组
            switch (fileName.Replace(".txt", ""))
            {
                // These cases run after the stored or drawn role is chosen, so they win over both
                // and their result is saved. The case is picked from the file name without .txt.
                // For abNewVipWindow the role survives only on ConvertUwp and only when the
                // package version code is not the one listed.
                case "abNewVipWindow":
                    {
                        if (AppSettings.Default.Platform == DataServicesPlatform.Qh360ConvertUwp)
                        {
                            if (EasyPay.AccountConfig.Camory_AUTH_PackageVersionCode == "1.0.9.3")
                            {
                                userRole = "a";
                            }
                        }
                        else
                        {
                            userRole = "a";
                        }
                        break;
                    }
                // The role survives only on LongyiUwpGift and only when the package version code
                // is none of the three listed.
                case "abGiftAccelerator":
                    {
                        if (AppSettings.Default.Platform == DataServicesPlatform.Qh360LongyiUwpGift)
                        {
                            if (EasyPay.AccountConfig.Camory_AUTH_PackageVersionCode == "1.0.9.1" || EasyPay.AccountConfig.Camory_AUTH_PackageVersionCode == "1.0.9.2" || EasyPay.AccountConfig.Camory_AUTH_PackageVersionCode == "1.0.9.3")
                            {
                                userRole = "a";
                            }
                        }
                        else
                        {
                            userRole = "a";
                        }
                        break;
                    }
                // Every platform except ConvertUwp is forced to a.
                case "abDirectEnterVip":
                    {
                        if (AppSettings.Default.Platform != DataServicesPlatform.Qh360ConvertUwp)
                        {
                            userRole = "a";
                        }
                        break;
                    }
                // Same rule as abGiftAccelerator: the role survives only on LongyiUwpGift with a
                // version code outside the three listed.
                case "abNoLogin":
                    {
                        if (AppSettings.Default.Platform == DataServicesPlatform.Qh360LongyiUwpGift)
                        {
                            if (EasyPay.AccountConfig.Camory_AUTH_PackageVersionCode == "1.0.9.1" || EasyPay.AccountConfig.Camory_AUTH_PackageVersionCode == "1.0.9.2" || EasyPay.AccountConfig.Camory_AUTH_PackageVersionCode == "1.0.9.3")
                            {
                                userRole = "a";
                            }
                        }
                        else
                        {
                            userRole = "a";
                        }
                        break;
                    }
                // The role survives only on the HW and Standard platforms.
                case "abHWOneTimeFree":
                    {
                        if (AppSettings.Default.Platform != DataServicesPlatform.HW && AppSettings.Default.Platform != DataServicesPlatform.Standard)
                        {
                            userRole = "a";
                        }
                        break;
                    }
                // The two cases share one rule: the role survives only on the two UWP platforms
                // and only when the package version code equals the one listed.
                case "abBackhaulTiming":
                case "abBackhaulRatio":
                    {
                        if (AppSettings.Default.Platform == DataServicesPlatform.Qh360LongyiUwpGift || AppSettings.Default.Platform == DataServicesPlatform.Qh360ConvertUwp)
                        {
                            if (EasyPay.AccountConfig.Camory_AUTH_PackageVersionCode != "1.0.9.3")
                            {
                                userRole = "a";
                            }
                        }
                        else
                        {
                            userRole = "a";
                        }
                        break;
                    }
            }
            // Copies the role to the UserAccountHelper property for this test, which is where
            // other code reads it. A file name that matches none of these still has its role saved
            // to disk below.
            if (fileName.Equals(userRoleFileName))
            {
                EasyPay.UserAccountHelper.UsetRole = userRole;
            }
            else
            if (fileName.Equals(PDFEditRoleName))
            {
                EasyPay.UserAccountHelper.EditUserRole = userRole;
            }
            else  if (fileName.Equals(TransAPIRoleName))
            {
                EasyPay.UserAccountHelper.TransAPIRole = userRole;
            }
            else if (fileName.Equals(DoubleElevenName))
            {
                EasyPay.UserAccountHelper.DoubleElevenRole = userRole;
            }
            else if (fileName.Equals(TrialRoleName))
            {
                EasyPay.UserAccountHelper.TrialRole = userRole;
            }
            else if (fileName.Equals(AnniversaryRoleName))
            {
                EasyPay.UserAccountHelper.AnniversaryRole = userRole;
            }

            else if (fileName.Equals(LYOneDayVipRoleName))
            {
                EasyPay.UserAccountHelper.AbLYOneDayVipRole = userRole;
            }
            else if (fileName.Equals(NewLYOneDayVipRoleName))
            {
                EasyPay.UserAccountHelper.NewAbLYOneDayVipRole = userRole;
            }
            else if (fileName.Equals(LYPriceTestRoleName))
            {
                EasyPay.UserAccountHelper.AbLYPriceTestRoleName = userRole;
            }
            else if (fileName.Equals(AlipaySubscriptionTestRoleName))
            {
                EasyPay.UserAccountHelper.ABAlipaySubscriptionTestRole = userRole;
            }
            else if (fileName.Equals(LY618ActivityTestRoleName))
            {
                EasyPay.UserAccountHelper.ABLY618ActivityTestRole = userRole;
            }
            else if (fileName.Equals(BlindBoxActivityTestRoleName))
            {
                EasyPay.UserAccountHelper.ABBlindBoxActivityTestRole = userRole;
            }
            else if (fileName.Equals(QH360ConvertLimitNumTestRoleName))
            {

                EasyPay.UserAccountHelper.ABQH360ConvertLimitNumTestRole = userRole;
            }
            else if (fileName.Equals(ConversionPreviewTestRoleName))
            {

                EasyPay.UserAccountHelper.ConversionPreviewTestRole = userRole;
            }
            else if (fileName.Equals(ConversionResultPreviewTestRoleName))
            {

                EasyPay.UserAccountHelper.ConversionResultPreviewTestRole = userRole;
            }
            else if (fileName.Equals(IsLimitedTimeBuyPermanentVip))
            {
                EasyPay.UserAccountHelper.ABIsLimitedTimeBuyPermanentVip = userRole;
            }
            else if (fileName.Equals(WeekVipTestRoleName))
            {
                EasyPay.UserAccountHelper.WeekVipTestRole = userRole;
            }
            else if (fileName.Equals(QuarterlyAnnualVipTestRoleName))
            {
                EasyPay.UserAccountHelper.QuarterlyAnnualVipTestRole = userRole;
            }
            else if (fileName.Equals(IsPopFreeTimeRunOutTip))
            {
                EasyPay.UserAccountHelper.ABIsPopFreeTimeRunOutTip = userRole;
            }
            else if (fileName.Equals(UninstallCoupons))
            {
                EasyPay.UserAccountHelper.ABUninstallCoupons = userRole;
            }


            else if (fileName.Equals(NewVipWindow))
            {
                EasyPay.UserAccountHelper.ABNewVipWindow = userRole;
            }
            else if (fileName.Equals(GiftAccelerator))
            {
                EasyPay.UserAccountHelper.ABGiftAccelerator = userRole;
            }
            else if (fileName.Equals(DirectEnterVip))
            {
                EasyPay.UserAccountHelper.ABDirectEnterVip = userRole;
            }
            else if (fileName.Equals(NoLogin))
            {
                EasyPay.UserAccountHelper.ABNoLogin = userRole;
            }
            else if (fileName.Equals(HWOneTimeFree))
            {
                EasyPay.UserAccountHelper.ABHWOneTimeFree = userRole;
            }
            else if (fileName.Equals(BackhaulTiming))
            {
                EasyPay.UserAccountHelper.ABBackhaulTiming = userRole;
            }
            else if (fileName.Equals(BackhaulRatio))
            {
                EasyPay.UserAccountHelper.ABBackhaulRatio = userRole;
            }
            else if (fileName.Equals(ABNewVIPRatio))
            {

                EasyPay.UserAccountHelper.ABNewVIPRatio = userRole;
            }
            else if (fileName.Equals(ABNewVIPSEMRatio))
            {

                EasyPay.UserAccountHelper.ABNewVIPSEMRatio = userRole;
            }
            else if (fileName.Equals(ABDllNewVIPSEMRatio))
            {

                EasyPay.UserAccountHelper.ABDllNewVIPSEMRatio = userRole;
            }
            else if (fileName.Equals(ABDllLYThemRatio))
            {

                EasyPay.UserAccountHelper.ABDllabDLLLyThemRatio = userRole;
                // On LongyiDllRepair, group b of the theme test sends an empty string through the
                // MvvmLight messenger with the HideExpertService token. Only recipients registered
                // for that token receive it, and the message is sent again on every assignment,
                // including one read back from the file.
                if ("b".Equals(userRole) && AppSettings.Default.Platform== DataServicesPlatform.Qh360LongyiDllRepair) {
                      
                    Messenger.Default.Send<string>("", "HideExpertService");

                }

            }
            // The file is overwritten on every call, so overrides and off switches are saved
            // exactly like a random draw.
            PathUtils.TxtFileOverwrite(PathUtils.CreatUserRoleFilePath(fileName, userRoleFoderName), userRole);

            return userRole;
        }
         
        /// <summary>
        /// Draws a role by weight from ab_config, where each entry's first key is a role name and
        /// its value is that role's share. For example, with a:0.3 and b:0.7 the shares become 30
        /// and 70, so rate is 100. A draw of 25 stops at a, because 30 &gt; 25, and a draw of 55
        /// passes a (30) and stops at b (100). It returns a when ab_config is null or empty.
        /// </summary>
        public string configeRoluTraffic(ABTestModel model)
        {
            string userRole = "a";
            /*
             * 角色名称: a 原角色 b 新角色
             */
            try
            {
                // Only the first pair of each dictionary is read, so any further pairs in an entry
                // are ignored.
                if (model.ab_config != null && model.ab_config.Count > 0)
                {

                    int rate = 0;

                    //求出总的方案流量
                    foreach (Dictionary<string, string> item in model.ab_config)
                    {
                        // Each share is multiplied by 100 and rounded to a whole number, so shares
                        // finer than 0.01 are lost. For example, 0.125 gives 12.5, and Math.Round
                        // rounds that to 12.
                        float page_config_traffic = HttpCline.StrToFloat(item.First().Value ) * 100;
                        rate += (int)Math.Round(page_config_traffic, 0);
                    }
                    // The upper bound is excluded, so random_n is between 0 and rate minus 1. When
                    // every share rounds to 0, rate is 0, Next returns 0, and no entry satisfies
                    // the check below, so the result stays a.
                    int random_n = random.Next(0, rate); // 随机数
                    int config_n = 0;
                    foreach (Dictionary<string, string> item in model.ab_config)
                    {
                        float page_config_traffic = HttpCline.StrToFloat(item.First().Value ) * 100;

                        config_n += (int)Math.Round(page_config_traffic, 0);

                        // The strict > makes each role cover the range from the previous running
                        // total up to its own total, excluding that total, which gives each role
                        // exactly its share of the draws.
                        if (config_n > random_n)
                        {
                            userRole = item.First().Key;
                            break;
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
            // Exceptions are swallowed and the result stays a. Examples are an entry with no
            // pairs, where First throws, or a negative total, which Random.Next rejects.
            return userRole;
        }

        /// <summary>
        /// 没有分配的角色时，获取默认的配置角色
        /// </summary>
        /// <returns></returns>
        public string NoRoleAssigned(string filePath, string fileName)
        {
            // Returns the stored role text as it is, with no trimming. When the file is missing or
            // empty, the role is worked out from the bundled JSON through analyticalData, which
            // also writes the file when the test's key is present.
            string content ="";
            if (File.Exists(filePath))
            { //如果这个文件不为空，就读取这个文件内容
                content = File.ReadAllText(filePath);
            }
            if (string.IsNullOrEmpty(content))
            {
                // This reads a different file name from the one in downLoadOver, and an exception
                // from reading it is not caught here; callers such as HeaderDic catch it
                // themselves.
                var text = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ABTest\\DLLRepair-ABTest.json", Encoding.UTF8);
                content = analyticalData(text, fileName);//解析本地
            }
            return content;
        }
        /// <summary>
        /// 获取角色
        /// </summary>
        /// <returns></returns>

        public static string GetUserRole(string fileName )
        {
            // The instance exists only to reach the instance methods. Its constructor also sets
            // the static locationPath again.
            ABTest abt = new ABTest();
            string filePath = PathUtils.CreatUserRoleFilePath(fileName, userRoleFoderName);
            return   abt.NoRoleAssigned(filePath, fileName);
        }

        /// <summary>
        /// Builds a map from test name to role for the names in TestNameArray. A test whose role
        /// comes back empty stops the loop, so it and every later name are left out. Any exception
        /// for one name is swallowed and the loop moves on to the next name.
        /// </summary>
        public static Dictionary<string, object> HeaderDic() {

            ABTest abt = new ABTest();
            Dictionary<string, object> ABLists = new Dictionary<string, object>();

            foreach (var testName in abt.TestNameArray)
            {
                try
                {
                    var FileName = testName + ".txt";
                    if (string.IsNullOrEmpty(GetLocationABRole(FileName)))
                    {
                        break;
                    }
                    if (testName.Equals("abTest"))
                    {
                        FileName = userRoleFileName;
                    }
                    // Reads the role a second time instead of reusing the first result. By now the
                    // first call may have written the file, so this read normally comes from disk.
                    ABLists.Add(testName, GetLocationABRole( FileName));
                }
                catch
                { }
            }
            return ABLists;
        }

        //下载动态价格配置
        public void DynamicPriceCludle()
        {
            // Same download-then-parse steps as ABRouleConfig, but for the price JSON and with no
            // role assignment.
            DynamicPriceDown();
        }
        /// <summary>
        /// Parsing runs inside this try, so a malformed price document is also caught here and only
        /// logged.
        /// </summary>
        public void DynamicPriceDown()
        {
            try
            {
                using HttpWebResponse respone = (HttpWebResponse)HttpWebRequest.Create(price_url).GetResponse();
                using Stream st = respone.GetResponseStream();
                using Stream so = new FileStream(dynamicLocationPath, FileMode.Create);
                byte[] by = new byte[1024 * 2];
                int osize = st.Read(by, 0, by.Length);
                while (osize > 0)
                {
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, by.Length);
                }
                so.Close();
                st.Close();
                dynamicPriceLoadOver();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Runs only after a successful copy, so the file normally exists. When it does not, empty
        /// text is passed on, deserializes to null, and the check below skips all assignments.
        /// </summary>
        public void dynamicPriceLoadOver()
        {
            string content = "";
            if (File.Exists(dynamicLocationPath))
            {
                content = File.ReadAllText(dynamicLocationPath);
            }
            analyticalPriceData(content);
        }
        public void analyticalPriceData(string textContent)
        {
            Dictionary<object, object> dicConfig = JsonConvert.DeserializeObject<Dictionary<object, object>>(textContent);
            if (dicConfig != null)
            {
                // A missing key leaves config null, which serializes to the text null. The
                // deserialized value is assigned as it is, so PriceModel does not keep a model
                // from an earlier load.
                dicConfig.TryGetValue("ab360SEMPrice", out object config);
                EasyPay.UserAccountHelper.PriceModel = JsonConvert.DeserializeObject<EasyPay.ABPriceTestModel>(JsonConvert.SerializeObject(config));
                dicConfig.TryGetValue("ab360SEMPrice_old", out object oldConfig);
                EasyPay.UserAccountHelper.PriceModel_old = JsonConvert.DeserializeObject<EasyPay.ABPriceTestModel>(JsonConvert.SerializeObject(oldConfig));

            }

        }


        /// <summary>
        /// Overwrites the scan record with the given text. Write failures are swallowed, so callers
        /// cannot tell whether it was saved.
        /// </summary>
        public static void SaveScanRecord(string text)
        {
            try
            {
                PathUtils.TxtFileOverwrite(ScanLocationPath, text);
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Returns an empty string both when the file does not exist and when reading it fails, so
        /// callers cannot tell those cases apart from an empty saved record.
        /// </summary>
        public static string GetScanRecord()
        {
            if (File.Exists(ScanLocationPath))
            { //如果这个文件不为空，就读取这个文件内容
                try
                {
                    return File.ReadAllText(ScanLocationPath);
                }
                catch (Exception)
                {


                }
            }
            return "";
        }
        /// <summary>
        /// Same overwrite-and-swallow rule as SaveScanRecord, but for the repair record file.
        /// </summary>
        public static void SaveRepairRecord(string text)
        {
            try
            {
                PathUtils.TxtFileOverwrite(RepairLocationPath, text);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Same read rule as GetScanRecord: an empty string when the file is missing or cannot be
        /// read.
        /// </summary>
        public static string GetRepairRecord()
        {
            if (File.Exists(RepairLocationPath))
            { //如果这个文件不为空，就读取这个文件内容
                try
                {
                    return File.ReadAllText(RepairLocationPath);
                }
                catch (Exception)
                {


                }
            }
            return "";
        }

        //下载动态价格配置
        public void OtherDynamicPriceCludle()
        {
            // Same steps as DynamicPriceCludle, but for the per-platform price file.
            OtherDynamicPriceDown();
        }
        public void OtherDynamicPriceDown()
        {
            try
            {
                using HttpWebResponse respone = (HttpWebResponse)HttpWebRequest.Create(otherPrice_url).GetResponse();
                using Stream st = respone.GetResponseStream();
                using Stream so = new FileStream(otherdynamicLocationPath, FileMode.Create);
                // Uses a 20 KB chunk instead of 2 KB. Only the number of reads changes, not the
                // bytes written.
                byte[] by = new byte[1024 * 20];
                int osize = st.Read(by, 0, by.Length);
                while (osize > 0)
                {
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, by.Length);
                }
                so.Close();
                st.Close();
                OtherdynamicPriceLoadOver();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        public void OtherdynamicPriceLoadOver()
        {
            string content = "";
            // As in dynamicPriceLoadOver, a missing file gives empty text and no assignment.
            if (File.Exists(otherdynamicLocationPath))
            {
                content = File.ReadAllText(otherdynamicLocationPath);
            }
            OtheranalyticalPriceData(content);
        }
        public void OtheranalyticalPriceData(string textContent)
        {
            Dictionary<object, object> dicConfig = JsonConvert.DeserializeObject<Dictionary<object, object>>(textContent);
            if (dicConfig != null)
            {
                // The lookup key is the platform enum's name, so the JSON must use that exact
                // spelling for this build's platform.
                var platform = AppSettings.Default.Platform.ToString();
                dicConfig.TryGetValue(platform, out object config);
                var modelJson = JsonConvert.SerializeObject(config);
                // When the platform has no entry, the serialized value is the text null and
                // OtherPriceModel keeps whatever value it held before.
                if (!string.IsNullOrEmpty(modelJson) && !"null".Equals(modelJson))
                {
                    EasyPay.UserAccountHelper.OtherPriceModel = JsonConvert.DeserializeObject<EasyPay.ABPriceTestModel>(modelJson);
                }

            }
        }
        
    }
}
