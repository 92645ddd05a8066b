/*
 * Sends one-shot LLM action requests and feedback scores to the LMS service and keeps a list of
 * the requests it has sent, keyed by request ID. A request's definition comes from the current
 * scenario's LLMRequestsData. Its response object is initialised, marked Waiting, then filled by
 * the REST callback, and an LLMPostResponseReceiveEvent tells listeners whether the post
 * succeeded. Feedback reads the inference ID from a stored request's reply, so it depends on an
 * earlier action send in the same session.
 */
using Newtonsoft.Json;
using Proyecto26;
using System;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.InGameEditor;

namespace Mibeza.LLM
{
    public class LLMActionManager
    {
        private static LLMActionManager instance;
        public static LLMActionManager Instance => instance ?? (instance = (new LLMActionManager()));

        /// <summary>
        /// Requests sent this session, with at most one entry per requestID because AddLLMRequest
        /// replaces a match in place.
        /// </summary>
        private List<LLMRequest> requests = new List<LLMRequest>();
        /// <summary>
        /// Set by SendActionRequest from the current scenario and read again by
        /// SendFeedbackRequest, so a feedback send needs an action send to have run first.
        /// </summary>
        private LLMRequestsData llmRequestsData;
        public const string AnonymousUserID = "anonymous";

        //make sure to set the instance in order to le LLMManager to sub-instance it whenever the LLMManager is created.
        private LLMActionManager()
        {
            instance = this;
        }

        /// <summary>
        /// Returns null when no request with this ID has been sent.
        /// </summary>
        public LLMRequest GetLLMRequest(string requestID)
        {
            LLMRequest llmRequest = requests.Find(x => x.requestID == requestID);

            return llmRequest;
        }

        private void AddLLMRequest(LLMRequest llmRequest)
        {
            int indexOfExistingLLMRequest = requests.FindIndex(x => x.requestID == llmRequest.requestID);

            // Replacing at the same index keeps the list free of duplicate IDs; for example,
            // sending request q1 twice leaves one entry holding the latest object.
            if (indexOfExistingLLMRequest >= 0)
            {
                requests[indexOfExistingLLMRequest] = llmRequest;
                return;
            }

            requests.Add(llmRequest);
        }


        /// <summary>
        /// Resolves the request from the current scenario's data, runs the consent, connectivity
        /// and parameter checks, and posts it. The request is stored first, so a failed check
        /// marks this send's response Failed instead of leaving an earlier send's reply in place.
        /// </summary>
        public void SendActionRequest(string requestID)
        {
            Scenario currentScenario = ScenarioManager.Instance.CurrentScenario;
            llmRequestsData = currentScenario.llmRequestsData;

            LLMRequest llmRequest = llmRequestsData.GetRequest(requestID);
            AddLLMRequest(llmRequest);

            if (!llmRequestsData.canUseLLM)
            {
                llmRequest.response.Response.status = LLMResponseStatus.Failed;
                return;
            }

            if (!AppSettings.Features.Internet)
            {
                llmRequest.response.Response.status = LLMResponseStatus.Failed;
                return;
            }


            // The action's fields are filled from the listed states and the user info before
            // IsParametersSet checks them; reversing the order would validate values not yet
            // filled.
            llmRequest.action.Action.SetActionData(llmRequest.action.stateIDs);
            llmRequest.action.Action.SetUserInfo();

            if (!llmRequest.action.Action.IsParametersSet())
            {
                llmRequest.response.Response.status = LLMResponseStatus.Failed;
                return;
            }

            RequestHelper requestOptions = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.LMS, LLMActionRequest.Url()),
                Headers = new Dictionary<string, string>()
                    {
                        { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.LMS) },
                        { "appBundleVersion",  BuildInfo.BUNDLE_VERSION}
                    },
                Body = llmRequest.action.Action,
                EnableDebug = false
            };

            // Init is called on the response before it is marked Waiting; the base type's Init
            // does nothing, so any reset comes from the derived response type.
            llmRequest.response.Response.Init();

            llmRequest.response.Response.status = LLMResponseStatus.Waiting;

            RestClient.Post(requestOptions)
                .Then(response =>
                {
                    llmRequest.response.Response.ReceiveResponse(response);

                    EventsManager.Broadcast(new LLMPostResponseReceiveEvent() { requestSuccessful = true });

                })
                .Catch(ex =>
                {
                    //we protect against any input check error
                    llmRequest.response.Response.ReceiveError(ex, llmRequest.action.Action.actionId);

                    // ReceiveError has already marked the response Failed and reported the action
                    // ID as the dashboard context; the event carries requestSuccessful false.
                    EventsManager.Broadcast(new LLMPostResponseReceiveEvent() { requestSuccessful = false });
                });
        }

        public void SendFeedbackRequest(string feedbackRequestID, LLMFeedbackScore feedbackScore)
        {
            LLMFeedback feedbackRequest = llmRequestsData.GetFeedbackRequest(feedbackRequestID);
            // The linked request comes from this manager's sent list, not from the asset, so a
            // request never sent this session yields null and the method logs and returns.
            LLMRequest llmRequest = GetLLMRequest(feedbackRequest.requestID);

            if (llmRequest == null)
            {
                Debug.LogError("LLM request not found.");
                return;
            }

            // The body is built fresh. feedbackForPart comes from the asset, and endUserId falls
            // back to AnonymousUserID when the profile ID is null. inferenceId comes from the
            // stored response, and userFeedback is the score's enum name.
            RequestHelper requestOptions = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.LMS, LLMFeedbackRequest.Url()),
                Headers = new Dictionary<string, string>()
                    {
                        { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.LMS) },
                        { "appBundleVersion",  BuildInfo.BUNDLE_VERSION}
                    },
                Body = new LLMFeedbackData
                {
                    endUserId = UserProfileManager.Instance.userProfile.ID ?? AnonymousUserID,
                    inferenceId = llmRequest.response.Response.inferenceId,
                    feedbackForPart = feedbackRequest.feedbackData.feedbackForPart,
                    userFeedback = feedbackScore.ToString()
                },
                EnableDebug = false
            };

            // Results are only logged: no status on the request changes and no event is broadcast
            // for feedback.
            RestClient.Post<LLMFeedbackData>(requestOptions)
                .Then(response =>
                {
                    BSLogger.Log("LLMFeedback succeeded", BSLogger.LogClassification.Step);
                })
                .Catch(ex =>
                {
                    //we protect against any input check error
                    Debug.LogError("LLMFeedback error: " + ex.Message + " => " + (ex as RequestException)?.Response);
                });


        }

    }
}
