/*
 * Forwards payment requests to a native library that ships as separate 64-bit and 32-bit builds.
 * EvritraSDK has three payment entry points: token, plain and device-ID. Each picks the build that
 * matches the running process and passes its arguments through. LYSDK_Pay first wraps its two
 * strings in StringBuilders. EvritraSDK_x64 and EvritraSDK_x86 only declare the native functions,
 * binding the same export names to different relative DLL paths. Results come back as the int
 * return value, the text written into outbuffer, and calls to payStatusCallback.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TorlaVex.ServerCommunicate
{
    /// <summary>
    /// Call these wrappers rather than the import classes: a process can load only a DLL of its own
    /// bitness, so the other build fails on its first call.
    /// </summary>
    internal class EvritraSDK
    {

        //发起支付Token 接口
        internal static int LYSDK_PayByToken([In] IntPtr hwndParent,
            [In] StringBuilder prikey,
            [In] string in_param,
            [In] StringBuilder token,
            [Out] StringBuilder outbuffer,
            [In] int bufLen,
            [In] LYSDK_PAYSTATUS_CALLBACK payStatusCallback)
        {
            // Process bitness decides here, not the OS. A 32-bit process on 64-bit Windows gets
            // false and loads the x86 build.
            if (Environment.Is64BitProcess)
            {
                // This wrapper has no try/catch, so a DLL that cannot be loaded or lacks the
                // export throws to the caller.
                return EvritraSDK_x64.LYSDK_PayByToken(hwndParent,
                             prikey,
                             in_param,
                             token,
                             outbuffer,
                             bufLen,
                             payStatusCallback);
            }
            else
            {
                return EvritraSDK_x86.LYSDK_PayByToken(hwndParent,
                             prikey,
                             in_param,
                             token,
                             outbuffer,
                             bufLen,
                             payStatusCallback);
            }
        }

        //发起支付接口
        internal static int LYSDK_Pay([In] IntPtr hwndParent,
            [In] string prikey,
            [In] string in_param,
            [Out] StringBuilder outbuffer,
            [In] int bufLen,
            [In] LYSDK_PAYSTATUS_CALLBACK payStatusCallback)
        {
            // Any exception becomes a return value of 0. This includes a missing DLL or export, so
            // a 0 result may come from this catch or from the native function itself.
            try
            {
                if (Environment.Is64BitProcess)
                {
                    // The import declares StringBuilder for prikey and in_param, so each string is
                    // copied into a new builder holding its text.
                    return EvritraSDK_x64.LYSDK_Pay(hwndParent,
                                  new StringBuilder().Append(prikey),
                                  new StringBuilder().Append(in_param),
                                  outbuffer,
                                  bufLen,
                                  payStatusCallback);
                }
                else
                {
                    return EvritraSDK_x86.LYSDK_Pay(hwndParent,
                                  new StringBuilder().Append(prikey),
                                  new StringBuilder().Append(in_param),
                                  outbuffer,
                                  bufLen,
                                  payStatusCallback);
                }

            }
            catch (Exception)
            {
                return 0;
            }
        }

        //使用ID号发起支付接口
        internal static int LYSDK_PayByDeviceID([In] IntPtr hwndParent,
            [In] StringBuilder prikey,
            [In] StringBuilder in_param,
            [Out] StringBuilder outbufer,
            [In] int bufLen,
            [In] LYSDK_PAYSTATUS_CALLBACK payStatus_callback)
        {
            // As in LYSDK_Pay, failures to load or call the native function return 0.
            try
            {
                if (Environment.Is64BitProcess)
                {
                    // The native side fills outbufer, and the marshaler gives it a buffer of the
                    // builder's Capacity. The caller needs a capacity of at least bufLen
                    // characters.
                    return EvritraSDK_x64.LYSDK_PayByDeviceID(hwndParent,
                                   prikey,
                                  in_param,
                                  outbufer,
                                  bufLen,
                                  payStatus_callback);
                }
                else
                {
                    // The marshaler keeps payStatus_callback alive only for the duration of this
                    // call. If native code invokes it after returning, the caller must keep the
                    // delegate referenced.
                    return EvritraSDK_x86.LYSDK_PayByDeviceID(hwndParent,
                                  prikey,
                       in_param,
                       outbufer,
                       bufLen,
                       payStatus_callback);
                }

            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
    /// <summary>
    /// Binds to the DLL under LYSDK\x64 by relative path. The library loads on the first call, not
    /// when the class is touched.
    /// </summary>
    internal class EvritraSDK_x64
    {

        /// <summary>
        /// No CharSet is given, so strings and StringBuilders are marshaled as ANSI in the system
        /// code page. Characters outside that code page cannot pass through unchanged.
        /// </summary>
        [DllImport(@"LYSDK\x64\LYSDK2.dll", EntryPoint = "LYSDK_PayByToken")]
        internal static extern int LYSDK_PayByToken([In] IntPtr hwndParent,
            [In] StringBuilder prikey,
            [In] string in_param,
            [In] StringBuilder token,
            [Out] StringBuilder outbuffer,
            [In] int bufLen,
            [In] LYSDK_PAYSTATUS_CALLBACK payStatusCallback);

        //从收银台获取到的支付密钥
        //支付结果请求(注意！ ！参数值中请对双引号及百分号进行编码，本SDK中使用双引号，百分号来替换)
        [DllImport(@"LYSDK\x64\LYSDK2.dll", EntryPoint = "LYSDK_Pay")]
        internal static extern int LYSDK_Pay([In] IntPtr hwndParent,
            [In] StringBuilder prikey,
            [In] StringBuilder in_param,
            [Out] StringBuilder outbufer,
            [In] int bufLen,
            [In] LYSDK_PAYSTATUS_CALLBACK payStatusCallback);

        //使用ID号发起支付
        //prikey：从收银台获取到的支付密钥
        //in_param：支付请求(如果有中文或空格请使用UrlEncode编码)
        //outbuffer：输出参数
        //bufLen:请求的长度
        //payStatusCallback：接收回调消息的函数
        [DllImport(@"LYSDK\x64\LYSDK2.dll", EntryPoint = "LYSDK_PayByDeviceID")]
        internal static extern int LYSDK_PayByDeviceID([In] IntPtr hwndParent,
            [In] StringBuilder prikey,
            [In] StringBuilder in_param,
            [Out] StringBuilder outbufer,
            [In] int bufLen,
            [In] LYSDK_PAYSTATUS_CALLBACK payStatus_callback);
    }
    /// <summary>
    /// This class mirrors EvritraSDK_x64 with the same signatures, but it loads from the LYSDK\x86
    /// folder. Change both classes together.
    /// </summary>
    internal class EvritraSDK_x86
    {
        //发起支付Token 接口
        [DllImport(@"LYSDK\x86\LYSDK2.dll", EntryPoint = "LYSDK_PayByToken")]
        internal static extern int LYSDK_PayByToken([In] IntPtr hwndParent,
            [In] StringBuilder prikey,
            [In] string in_param,
            [In] StringBuilder token,
            [Out] StringBuilder outbuffer,
            [In] int bufLen,
            [In] LYSDK_PAYSTATUS_CALLBACK payStatusCallback);


        //发起支付接口
        //从收银台获取到的支付密钥
        //支付结果请求(注意！ ！参数值中请对双引号及百分号进行编码，本SDK中使用双引号，百分号来替换)
        [DllImport(@"LYSDK\x86\LYSDK2.dll", EntryPoint = "LYSDK_Pay")]
        internal static extern int LYSDK_Pay([In] IntPtr hwndParent,
              [In]  StringBuilder prikey,
            [In]    StringBuilder in_param,
            [Out] StringBuilder outbufer,
            [In] int bufLen,
            [In] LYSDK_PAYSTATUS_CALLBACK payStatusCallback);

        //使用ID号发起支付
        //prikey：从收银台获取到的支付密钥
        //in_param：支付请求(如果有中文或空格请使用UrlEncode编码)
        //outbuffer：输出参数
        //bufLen:请求的长度
        //payStatusCallback：接收回调消息的函数
        [DllImport(@"LYSDK\x86\LYSDK2.dll", EntryPoint = "LYSDK_PayByDeviceID")]
        internal static extern int LYSDK_PayByDeviceID([In] IntPtr hwndParent,
            [In] StringBuilder prikey,
            [In] StringBuilder in_param,
            [Out] StringBuilder outbufer,
            [In] int bufLen,
            [In] LYSDK_PAYSTATUS_CALLBACK payStatus_callback);
    }
}
