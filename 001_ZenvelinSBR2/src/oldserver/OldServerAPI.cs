/*
 * Unity component that lazily builds an OldServer and wraps its ping, support request and
 * newsletter calls. Each public call passes this component and a lambda to OldServer. The matching
 * handler treats a reply as successful only when both the request and the response report success.
 * It then hands the cast data, or the error string, to the caller's callback.
 */
using System;
using UnityEngine;
using SunsetBiker.Server;
using System.Text;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2.oldserver
{
    public class OldServerAPI : MonoBehaviour
    {
        /// <summary>
        /// Filled on first access of OldServer, and SetupServer is not called again while this
        /// field is non-null.
        /// </summary>
        protected OldServer oldServer;
        public OldServer OldServer
        {
            get
            {
                if (oldServer == null)
                {
                    oldServer = SetupServer();
                }
                return oldServer;
            }
        }

        /// <summary>
        /// There should be only one @server object with the @server tag. Use it only.
        /// </summary>
        /// <returns></returns>
        public static OldServerAPI GetInstance()
        {
            return Utils.FindObjectWithTag<OldServerAPI>("server");
        }

        public OldServer SetupServer()
        {
            OldServer server = new OldServer()
            {
                ApiKey = "YOUR_API_KEY",
                Url = "https://racer.example/api/"
            };
            // This replaces the initializer's Url with ServerAPI.SettingUrl, which takes
            // SBR2_SERVER_URL or a local address and ends with exactly one slash.
            server.Url = Zenvelin.SBR2.server.ServerAPI.SettingUrl;
            return server;
        }

        public void Ping()
        {
            OldServer.Ping(this, onServerPingResponse);
        }

        protected void onServerPingResponse(OldRequest request, OldResponse response)
        {
            if (request.isSuccess() && response.isSuccess())
            {
                Debug.Log("onServerPingResponse success");
            }
            else
            {
                Debug.Log("onServerPingResponse ERROR " + response.Error);
            }
        }

        public void SendSupportRequest(string email, string text, Action<bool, OldSupportRequestNewData, string> onComplete)
        {
            string deviceModel = SystemInfo.deviceModel;
            // The device data is always the Base64 of an empty JSON object, and the app version is
            // fixed.
            string deviceData = Convert.ToBase64String(Encoding.UTF8.GetBytes("{}"));
            string appVersion = "0.1";
            string operatingSystem = SystemInfo.operatingSystem;
            OldServer.SupportRequestNew(this, email, text, deviceModel, deviceData, appVersion, operatingSystem, (req, res) =>{
                onSendSupportRequestReponse(req, res, onComplete);
            });
        }

        public void onSendSupportRequestReponse(OldRequest request, OldResponse response, Action<bool, OldSupportRequestNewData, string> onComplete)
        {
            if (request.isSuccess() && response.isSuccess())
            {
                // The as cast gives null when the data has another type, so onComplete can receive
                // true with null data.
                OldSupportRequestNewData data = response.Data as OldSupportRequestNewData;
                onComplete(true, data, null);
            }
            else
            {
                // Failure here covers both a failed transport and a server reply that is not a
                // success, and response.Error is passed on as the message.
                onComplete(false, null, response.Error);
            }
        }

        public void NewsletterNew(string email, string source, Action<bool, OldNewsletterNewData, string> onComplete)
        {
            OldServer.NewsletterNew(this, email, source, (req, res) =>
            {
                onNewletterNewRequestReponse(req, res, onComplete);
            });
        }

        public void onNewletterNewRequestReponse(OldRequest request, OldResponse response, Action<bool, OldNewsletterNewData, string> onComplete)
        {
            if (request.isSuccess() && response.isSuccess())
            {
                OldNewsletterNewData data = response.Data as OldNewsletterNewData;
                onComplete(true, data, null);
            }
            else
            {
                onComplete(false, null, response.Error);
            }
        }
    }
}
