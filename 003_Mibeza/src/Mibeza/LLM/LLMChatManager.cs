/*
 * Sends chat requests defined in the current scenario's LLMRequestsData to the LMS service and
 * keeps the sent ones for lookup by chat request ID. After consent, connectivity and data checks,
 * an Init chat is posted to the init endpoint. A Reply is put to a continue endpoint addressed by
 * the chat ID read from session state. Both paths share the same handlers, which fill the chat
 * response and broadcast LLMPostResponseReceiveEvent with the outcome.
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
    public class LLMChatManager
    {
        private static LLMChatManager instance;
        public static LLMChatManager Instance => instance ?? (instance = (new LLMChatManager()));

        /// <summary>
        /// At most one entry per chatRequestID, because AddChatLLMRequest replaces a match in
        /// place.
        /// </summary>
        private List<LLMChatRequest> chatRequests = new List<LLMChatRequest>();
        private LLMRequestsData llmRequestsData;

        //make sure to set the instance in order to le LLMManager to sub-instance it whenever the LLMManager is created.
        private LLMChatManager()
        {
            instance = this;
        }

        /// <summary>
        /// Returns null when no chat with this ID has been sent.
        /// </summary>
        public LLMChatRequest GetLLMChatRequest(string chatRequestID)
        {
            LLMChatRequest chatRequest = chatRequests.Find(x => x.chatRequestID == chatRequestID);

            return chatRequest;
        }

        private void AddChatLLMRequest(LLMChatRequest llmChatRequest)
        {
            int indexOfExistingLLMChatRequest = chatRequests.FindIndex(x => x.chatRequestID == llmChatRequest.chatRequestID);

            if (indexOfExistingLLMChatRequest >= 0)
            {
                chatRequests[indexOfExistingLLMChatRequest] = llmChatRequest;
                return;
            }

            chatRequests.Add(llmChatRequest);
        }

        public void SendChatRequest(string chatRequestID)
        {
            // llmRequestsData is set on each call from whichever scenario is current.
            Scenario scenario = ScenarioManager.Instance.CurrentScenario;
            llmRequestsData = scenario.llmRequestsData;

            LLMChatRequest chatRequest = llmRequestsData.GetChatRequest(chatRequestID);

            // Failed checks return before the request is stored, so GetLLMChatRequest gains no
            // entry from them.
            if (!llmRequestsData.canUseLLM)
            {
                chatRequest.chatResponse.ChatResponse.status = LLMResponseStatus.Failed;
                return;
            }

            if (!AppSettings.Features.Internet)
            {
                chatRequest.chatResponse.ChatResponse.status = LLMResponseStatus.Failed;
                return;
            }

            // Chat data is filled from the listed states before IsChatDataValid checks it.
            chatRequest.chatAction.ChatAction.SetChatActionData(chatRequest.chatAction.stateIDs);

            if (!chatRequest.chatAction.ChatAction.IsChatDataValid())
            {
                chatRequest.chatResponse.ChatResponse.status = LLMResponseStatus.Failed;
                return;
            }

            string url = "";

            // Both enum values set url; for example, a Reply whose chatIdState session state holds
            // the chat ID gets a continue URL built with that ID.
            switch (chatRequest.chatAction.chatRequestType)
            {
                case LLMChatAction.ChatRequestType.Init:
                    url = NetworkConnections.URL(NetworkConnections.Service.LMS, LLMChatInitRequest.Url());
                    break;

                case LLMChatAction.ChatRequestType.Reply:
                    url = NetworkConnections.URL(NetworkConnections.Service.LMS, LLMChatContinueRequest.Url(chatRequest.chatAction.GetChatId()));
                    break;
            }

            RequestHelper requestOptions = new RequestHelper
            {
                Uri = url,
                Headers = new Dictionary<string, string>()
                    {
                        { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.LMS) },
                        { "appBundleVersion",  BuildInfo.BUNDLE_VERSION}
                    },
                Body = chatRequest.chatAction.ChatAction,
                EnableDebug = false
            };

            // Init runs on the response before it is marked Waiting; the base type's Init is
            // empty.
            chatRequest.chatResponse.ChatResponse.Init();

            chatRequest.chatResponse.ChatResponse.status = LLMResponseStatus.Waiting;

            // Init creates a chat with POST, and Reply adds to an existing one with PUT, using the
            // same body and headers.
            switch (chatRequest.chatAction.chatRequestType)
            {
                case LLMChatAction.ChatRequestType.Init:
                    RestClient.Post(requestOptions)
                        .Then(response =>
                        {
                            ProcessChatResponse(response, chatRequest);
                        })
                        .Catch(ex =>
                        {
                            //we protect against any input check error
                            ProcessChatError(ex, chatRequest);
                        });
                    break;

                case LLMChatAction.ChatRequestType.Reply:
                    RestClient.Put(requestOptions)
                        .Then(response =>
                        {
                            ProcessChatResponse(response, chatRequest);
                        })
                        .Catch(ex =>
                        {
                            //we protect against any input check error
                            ProcessChatError(ex, chatRequest);
                        });
                    break;
            }

            //storing the request for potential retrieval later
            AddChatLLMRequest(chatRequest);

        }

        private static void ProcessChatResponse(ResponseHelper response, LLMChatRequest chatRequest)
        {
            chatRequest.chatResponse.ChatResponse.ReceiveResponse(response);
            EventsManager.Broadcast(new LLMPostResponseReceiveEvent() { requestSuccessful = true });
        }

        private static void ProcessChatError(Exception ex, LLMChatRequest chatRequest)
        {
            // promptName, not the chat request ID, becomes the dashboard context.
            chatRequest.chatResponse.ChatResponse.ReceiveError(ex, chatRequest.chatAction.ChatAction.promptName);

            EventsManager.Broadcast(new LLMPostResponseReceiveEvent() { requestSuccessful = false });
        }
    }
}
