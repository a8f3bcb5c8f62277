/*
 * Sends a newsletter sign-up to newsletter/new and reads the reply as NewsletterNewData.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Signs an email up for the newsletter; source tells where the sign-up came from.
    /// </summary>
    public class NewsletterNewRequest : Request
    {
        public NewsletterNewRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "newsletter/new";
            // email is the one required parameter. An empty source is removed instead of failing,
            // so a sign-up without a source still goes out.
            if (IsParameterEmpty("email", true))
                return false;
            RemoveParameterIfEmpty("source");
            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new JsonResponse<NewsletterNewData>();
            return Response.handleResponse(www, parameters);
        }
    }
}
