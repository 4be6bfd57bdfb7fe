/*
 * Android bridge helpers that read C strings from native pointers and call static methods on one
 * fixed Java class through JNI. The three platform queries each go through CallStaticFunc, which
 * first checks with a raw JNI lookup that the class exists and then calls through
 * AndroidJavaClass. When the class is missing they return the type's default value. PtrToString
 * hands the copied bytes to Util.BytesToString for the conversion.
 */
using UnityEngine;
using System;

namespace Jalledex
{
    /// <summary>
    /// 平台相关API
    /// </summary>
    public class Native
    {
        /// <summary>
        /// Dll 库名
        /// </summary>
        private const string NativeDLL = "OrochiMain";
        public const string NativeJavaClassName = "com/jalledex/KNative";
        #region platform api

        /// <summary>
        /// With len 0 the length is found by scanning to the first zero byte; e.g. bytes 'h','i',0
        /// give len 2 and two bytes are copied. A null pointer or a zero length gives string.Empty.
        /// </summary>
        public static string PtrToString(IntPtr ptr, int len = 0)
        {
            if (ptr == IntPtr.Zero)
            {
                return string.Empty;
            }
            if (len == 0)
            {
                for (; System.Runtime.InteropServices.Marshal.ReadByte(ptr, len) != 0; len++)
                {
                }
            }
            if (len == 0)
            {
                return string.Empty;
            }
            var buffer = new byte[len];
            System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, len);
            return Util.BytesToString(buffer);
        }

        /// <summary>
        /// Returns a JNI local reference that the caller owns, or IntPtr.Zero after logging an
        /// error when the class can't be found.
        /// </summary>
        public static IntPtr FindClass()
        {
            IntPtr kPtr = AndroidJNI.FindClass(NativeJavaClassName);
            if (kPtr == IntPtr.Zero)
            {
                Debugger.Error("Can't find java class: {0}", NativeJavaClassName);
            }
            return kPtr;
        }
        /// <summary>
        /// When the class is missing this returns default(T), which is null for the string queries
        /// below; the AndroidJavaClass is disposed once the call returns.
        /// </summary>
        public static T CallStaticFunc<T>(string funcName, params object[] param)
        {
            IntPtr kPtr = FindClass();
            if (kPtr != IntPtr.Zero)
            {
                // The class handle is a JNI local reference that is only checked here, so it is freed.
                AndroidJNI.DeleteLocalRef(kPtr);
                using (AndroidJavaClass jc = new AndroidJavaClass(NativeJavaClassName))
                {
                    return jc.CallStatic<T>(funcName, param);
                }
            }
            return default(T);
        }

        /// <summary>
        /// 获取IndieSDKPlugin.apk提供的Java类名
        /// </summary>
        /// <returns></returns>
        public static string GetPluginClassName()
        {
            // Passes the key SdkClassName to the Java getString method.
            return CallStaticFunc<string>("getString", "SdkClassName");
        }
        /// <summary>
        /// 获取当前网络类型
        /// WAP：WAP网络
        /// 2G：2G网络数据服务
        /// 3G：3G网络数据服务
        /// WIFI：WIFI网络
        /// OFFLINE：断网
        /// </summary>
        /// <returns></returns>
        public static string GetNetworkType()
        {
            return CallStaticFunc<string>("getNetworkType");
        }
        /// <summary>
        /// 获取安装包路径
        /// </summary>
        /// <returns></returns>
        public static string GetExePath()
        {
            return CallStaticFunc<string>("getApkPath");
        }

        #endregion

    }
}
