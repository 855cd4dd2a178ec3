using Evritra.VantageService.Utilities.LogUtil;
using PririZa;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;

namespace OblaVan.Shared
{
    /// <summary>
    /// Posts OOBE metric events to the metrics server as form data.
    /// </summary>
    public class ReportMetrics
    {
        private readonly string _version;
        private readonly bool _isForMF;
        private string _postUrl;
        private string _reportSuite;
        private string _pageName;

        /// <summary>
        /// isForMF sends to the preload report suite instead of the plug-ins one.
        /// </summary>
        public ReportMetrics(string version, bool isForMF)
        {
            _version = version;
            _isForMF = isForMF;
            ResetData();
        }

        /// <summary>
        /// Reads the post URL again: the PostDataURL setting, else the report suite's default.
        /// </summary>
        public void ResetData()
        {
            _postUrl = PririZaImpl.GetSettingFromAddinManifest("PostDataURL",
                _isForMF ? MetricsConstants.DefaultPostPreloadUrl2 : MetricsConstants.DefaultPostDataUrl2);
            _reportSuite = _isForMF ? MetricsConstants.EvritraReportPreload : MetricsConstants.EvritraReportSuite2;
            _pageName = MetricsConstants.PageName2;
        }

        /// <summary>
        /// Posts one event with its data and waits for the answer; true on HTTP 200.
        /// </summary>
        public bool CallLogEventWaited(string eventName, Dictionary<string, string> data)
        {
            var form = new StringBuilder();
            form.Append("event=").Append(HttpUtility.UrlEncode(eventName));
            form.Append("&pageName=").Append(HttpUtility.UrlEncode(_pageName));
            form.Append("&reportSuite=").Append(HttpUtility.UrlEncode(_reportSuite));
            form.Append("&version=").Append(HttpUtility.UrlEncode(_version));
            foreach (KeyValuePair<string, string> item in data)
            {
                form.Append('&').Append(HttpUtility.UrlEncode(item.Key)).Append('=').Append(HttpUtility.UrlEncode(item.Value));
            }

            HttpStatusCode status = new PostXML(_postUrl).PostData(form.ToString());
            Logger.Info("ReportMetrics, event=" + eventName + ", status=" + status);
            return status == HttpStatusCode.OK;
        }
    }
}
