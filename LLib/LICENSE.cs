/*
 * Talks to a licensing portal over HTTP through Utilities.Request and parses the JSON replies with
 * Json.NET. Key check, key reset, trial check, update and config queries send GET requests
 * carrying a license key, device ID or edition. GetTrialSettings posts a bundle of HWInfo hardware
 * IDs to a separate script endpoint. Every request failure is caught and turned into false or
 * null, with a generic message where there is an out parameter. All of them except
 * GetTrialSettings also log the exception text through LOG.AppendLog.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using ULib;

namespace LLib
{
    public static class LICENSE
    {
        public static bool CheckLicenseKey(string license, string deviceId, out string message)
        {
            // ライセンス認証
            var url = $"{PortalUrl}license/api/check_license?key={ license }&code2={ deviceId }";
            try
            {
                var response = Utilities.Request(url, Method.GET);
                var respObj = JObject.Parse(response.Content);
                // A missing or null "error" token casts to null, which never equals 0, so the key
                // is then treated as invalid.
                var errorValue = (int?)respObj.SelectToken("error");
                if (errorValue == 0)
                {
                    var expValue = respObj.SelectToken("exp");
                    var expireDate = DateTime.MinValue;
                    // On success, an "exp" that parses as a date becomes a message with the expiry
                    // in local time. Otherwise the server's message is passed through and may be
                    // null.
                    if (DateTime.TryParse((string)expValue, out expireDate))
                    {
                        message = $"ライセンスキーは{expireDate.ToLocalTime():yyyy-MM-dd HH:mm:ss}まで有効です";
                    }
                    else
                    {
                        message = (string)respObj.SelectToken("message");
                    }
                    return true;
                }
                else
                {
                    message = (string)respObj.SelectToken("message") ?? "不明なエラー";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Request exceptions and JSON parse errors both land here, giving false with the
                // generic message.
                LOG.AppendLog("CheckLicenseKey() - " + ex.Message);
                message = "不明なエラー";
                return false;
            }
        }

        public static bool ResetLicenseKey(string license, string deviceId, out string message)
        {
            // ライセンス認証
            var url = $"{PortalUrl}license/api/reset_license?key={ license }&code2={ deviceId }";
            try
            {
                var response = Utilities.Request(url, Method.GET);
                var respObj = JObject.Parse(response.Content);
                var errorValue = (int?)respObj.SelectToken("error");
                // The message is filled in whatever the outcome. Success depends solely on the
                // "error" token being 0.
                message = (string)respObj.SelectToken("message") ?? "不明なエラー";
                return (errorValue == 0);
            }
            catch (Exception ex)
            {
                LOG.AppendLog("ResetLicenseKey() - " + ex.Message);
                message = "不明なエラー";
                return false;
            }
        }

        public static JObject CheckTrial(string deviceId, int edition, out string message)
        {
            // Only the machine name is URI-escaped; the device ID and edition go into the query as
            // they are.
            var url = $"{PortalUrl}analytics/api/check_trial?device_id={deviceId}&edition={edition}&pc_name={Uri.EscapeDataString(Environment.MachineName)}";
            try
            {
                var response = Utilities.Request(url, Method.GET);
                var trialObj = JObject.Parse(response.Content);
                message = (string)trialObj.SelectToken("message") ?? "不明なエラー";
                // The whole parsed reply is returned for the caller to read. Null comes back only
                // when the request or the parse threw.
                return trialObj;
            }
            catch (Exception ex)
            {
                LOG.AppendLog("CheckTrial() - " + ex.Message);
                message = "不明なエラー";
                return null;
            }
        }

        public static JObject GetTrialSettings(string appName, long createdAt)
        {
            var url = TrialSettingsUrl;
            var jsonObj = new JObject();
            jsonObj.Add("app_name", appName);
            jsonObj.Add("computer_name", Environment.MachineName);
            // These WMI lookups run before the try, so any exception they raise reaches the caller
            // rather than producing null.
            jsonObj.Add("disk_id", HWInfo.DiskSerial());
            jsonObj.Add("cpu_id", HWInfo.CpuId());
            jsonObj.Add("board_id", HWInfo.BaseId());
            jsonObj.Add("bios_id", HWInfo.BiosId());
            jsonObj.Add("mac", HWInfo.MacId());
            jsonObj.Add("created_at", createdAt);
            // The hardware JSON is serialized to a string and sent as the value of a single "data"
            // entry.
            var data = new Dictionary<string, string>() {
                { "data", JsonConvert.SerializeObject(jsonObj) }
            };
            try
            {
                var response = Utilities.Request(url, Method.POST, data, "application/json");
                return JObject.Parse(response.Content);
            }
            catch
            {
                // Any failure, including an unparsable reply, yields null with nothing logged.
                return null;
            }
        }

        /// <summary>
        /// These are public, writable static fields shared by every method here.
        /// </summary>
        public static string PortalUrl = "https://license-portal.example/";

        public static string TrialSettingsUrl = @"https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";

        /// <summary>
        /// Computed once at type initialization from PortalUrl, which is declared earlier and so
        /// already set. Assigning PortalUrl later leaves BaseUrl unchanged.
        /// </summary>
        public static string BaseUrl = PortalUrl + "update_manager/uploads/";

        public static JObject GetUpdate(int edition)
        {
            var url = $"{PortalUrl}update_manager/api/get_update?edition={edition}";
            try
            {
                var response = Utilities.Request(url, Method.GET);
                // Returns the parsed update description for the edition, or null after logging on
                // failure.
                return JObject.Parse(response.Content);
            }
            catch (Exception ex)
            {
                LOG.AppendLog($"GetUpdate({edition}) - {ex.Message}");
                return null;
            }
        }

        public static JObject GetConfig(string deviceId, int edition)
        {
            // Sends the device ID and edition to the analytics update endpoint. The reply comes
            // back parsed, or null after logging.
            var url = $"{PortalUrl}analytics/api/update?device_id={deviceId}&edition={edition}";
            try
            {
                var response = Utilities.Request(url, Method.GET);
                return JObject.Parse(response.Content);
            }
            catch (Exception ex)
            {
                LOG.AppendLog($"GetConfig({edition}) - {ex.Message}");
                return null;
            }
        }
    }
}
