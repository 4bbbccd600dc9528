/*
 * Holds plain parameter bags handed to coroutines. One carries what is needed to send social
 * requests, such as title, message, recipients, payload, type, filters, a tracker id and a
 * completion callback. The other carries the requests to accept, a callback for each processed
 * request and a final callback.
 */
using System.Collections.Generic;
using UnityEngine;
using Belviro.Social.Requests;
using Belviro.Social.Common;

namespace Belviro.Social.Data
{
    public class SendRequestsCoroutineParameters
    {
        public OnSocialRequestsSentHandler Callback;

        public string Title;
        public string Message;

        public List<UserProfile>                RecipientList;
        public SocialRequestData                SocialRequestData;
        public List<ServerSocialRequest>        NewRequests;
        public SocialRequestType                SocialRequestType;
        public RequestFilters                   RequestFilters;
        public string                           TrackerId;
    }

    public class AcceptSocialRequestsCoroutineParameters
    {
        public List<SocialRequest>              Requests;
        public OnSocialRequestProcessedHandler  ProcessedCallback;
        public OnSocialRequestsSentHandler      FinishedCallback;
    }
}
