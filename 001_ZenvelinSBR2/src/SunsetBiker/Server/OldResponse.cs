using System;
using Zenvelin.SBR2.server;

namespace SunsetBiker.Server
{
    /// <summary>
    /// Legacy reply: the newer reply's error, or its data in the legacy data type.
    /// </summary>
    public class OldResponse : Response
    {
        public OldResponse(Request request, Func<object, object> toLegacyData)
        {
            Error = request.GetError();
            ErrorMessage = request.GetErrorMessage();
            Data = request.Response == null || request.Response.Data == null ? null : toLegacyData(request.Response.Data);
        }
    }
}
