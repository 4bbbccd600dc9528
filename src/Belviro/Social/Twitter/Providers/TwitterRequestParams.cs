using System.Collections.Generic;

using Belviro.Social.Common;

namespace Belviro.Social.Twitter.Providers
{
    /// <summary>
    /// One REST call in the provider's request queue. The queue fills RequestResult (true when the
    /// plugin reported success) and RequestResultObject (the plugin's answer) before it removes
    /// the request.
    /// </summary>
    public class RequestCallParams
    {
        public string RequestUrl;
        public string MethodType;
        public Dictionary<string, string> Parameters;

        public bool RequestResult;
        public object RequestResultObject;
    }

    /// <summary>
    /// Parameters of the share coroutine; To is null for a status update and lists the recipients
    /// of direct messages otherwise.
    /// </summary>
    public class RequestPostShareParams
    {
        public string[] To;
        public string Message;
        public string PhotoUrl;
        public string LocalImageDataPath;
        public OnSharePostedHandler Callback;
    }

    /// <summary>
    /// Parameters of the cursor-paged id list coroutine; the ids of every page are appended to
    /// ListToReturn.
    /// </summary>
    public class RequestPagedUserIdsParams
    {
        public string RequestUrl;
        public List<string> ListToReturn;
    }
}
