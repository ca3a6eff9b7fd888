/*
 * STAND-IN for the cloud center, a server that cannot be had here. Billing always answers unpaid:
 * a nonzero errorcode with its message and the price text. An uploaded operation-log entry is
 * written to cloudcenter.log beside the program, where a user can read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PC.Common
{
    public static class CloudAPIHelper
    {
        static readonly object logLock = new object();

        public static void ExecAPI(eCloudAPIType type, List<HttpsPostParam> httpParams, bool isPost, bool isHttps, bool showError, bool showLoading, Action<HttpsResult> callback)
        {
            Task.Run(() => callback(new HttpsResult()
            {
                errorcode = "1",
                errormeg = "高级防护尚未开通，请先在云中心购买",
                extramsg = "高级防护：30元/月"
            }));
        }

        internal static void UploadLog(string line)
        {
            lock (logLock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloudcenter.log"), line + Environment.NewLine);
            }
        }
    }
}
