/*
 * Runs the two-phase LLM conversation stored in the current scenario's LLMRequestsData: an init
 * request that starts it, then chat requests that continue it. Each phase prepares its part and
 * checks consent and connectivity. The part's request then prepares and validates its data, and is
 * sent with POST for init and PUT for chat. The reply text or error goes to that part's response,
 * and an LLMPostResponseReceiveEvent reports each outcome. Nothing is stored in this manager; the
 * state lives on the conversation object in the asset.
 */
using Newtonsoft.Json;
using Proyecto26;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.InGameEditor;
using System.Text;

namespace Mibeza.LLM
{
    public class LLMConversationManager
    {
        private static LLMConversationManager instance;
        public static LLMConversationManager Instance => instance ?? (instance = (new LLMConversationManager()));

        private LLMRequestsData llmRequestsData;

        //make sure to set the instance in order to le LLMManager to sub-instance it whenever the LLMManager is created.
        private LLMConversationManager()
        {
            instance = this;
        }

        public void SendConversationRequest(LLMConversation.ConversationLLMRequestType requestType, List<string> chatInitOverrides = null)
        {
            // The enum's zero value means no request and is ignored. Init starts a conversation,
            // and every other value is treated as a chat turn and passed on to PrepareData.
            if (requestType == default(LLMConversation.ConversationLLMRequestType))
                return;

            switch (requestType)
            {
                case LLMConversation.ConversationLLMRequestType.Init:
                    ConversationRequest_Init(chatInitOverrides);
                    break;

                default:
                    ConversationRequest_Chat(requestType);
                    break;
            }
        }

        #region Init

        private void ConversationRequest_Init(List<string> chatInitOverrides)
        {
            Scenario scenario = ScenarioManager.Instance.CurrentScenario;
            llmRequestsData = scenario.llmRequestsData;

            LLMConversation conversation = llmRequestsData.GetConversation();

            // The whole conversation is prepared only on init, whereas a chat turn prepares just
            // its own part.
            conversation.PrepLLMConversation();

            // PreparePart runs before the consent and connectivity checks, so it happens even when
            // the request is then refused.
            conversation.initPart.PreparePart();

            if (!llmRequestsData.canUseLLM)
            {
                conversation.initPart.response.status = LLMResponseStatus.Failed;
                return;
            }

            if (!AppSettings.Features.Internet)
            {
                conversation.initPart.response.status = LLMResponseStatus.Failed;
                return;
            }

            // chatInitOverrides, null unless the caller passes it, reaches the init request's
            // PrepareData unchanged.
            conversation.initPart.request.PrepareData(chatInitOverrides);

            if (!conversation.initPart.request.IsDataValid())
            {
                conversation.initPart.response.status = LLMResponseStatus.Failed;
                return;
            }

            // The init body is serialized with Newtonsoft and sent as raw UTF-8 with an explicit
            // JSON Content-Type, while the chat path below passes the request object as Body for
            // RestClient to serialize.
            string jsonString = JsonConvert.SerializeObject(conversation.initPart.request);

            RequestHelper requestOptions = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.LMS, LLMConversationInitRequest.Url()),
                BodyString = jsonString,
                BodyRaw = Encoding.UTF8.GetBytes(jsonString),
                Headers = new Dictionary<string, string>()
                    {
                        { "Content-Type", "application/json" },
                        { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.LMS) },
                        { "appBundleVersion",  BuildInfo.BUNDLE_VERSION}
                    },
                EnableDebug = false
            };

            // Waiting is set only once all checks pass and the request is built.
            conversation.initPart.response.status = LLMResponseStatus.Waiting;

            RestClient.Post(requestOptions)
                .Then(response =>
                {
                    // The response receives the raw reply text, not the ResponseHelper that the
                    // action and chat managers pass.
                    conversation.initPart.response.ReceiveResponse(response.Text);

                    EventsManager.Broadcast(new LLMPostResponseReceiveEvent() { requestSuccessful = true });

                })
                .Catch(ex =>
                {
                    //we protect against any input check error
                    conversation.initPart.response.ReceiveError(ex);

                    EventsManager.Broadcast(new LLMPostResponseReceiveEvent() { requestSuccessful = false });
                });

        }

        #endregion

        #region Chat

        private void ConversationRequest_Chat(LLMConversation.ConversationLLMRequestType requestType)
        {
            Scenario scenario = ScenarioManager.Instance.CurrentScenario;
            llmRequestsData = scenario.llmRequestsData;

            LLMConversation conversation = llmRequestsData.GetConversation();

            conversation.chatPart.PreparePart();

            if (!llmRequestsData.canUseLLM)
            {
                conversation.chatPart.response.status = LLMResponseStatus.Failed;
                return;
            }

            if (!AppSettings.Features.Internet)
            {
                conversation.chatPart.response.status = LLMResponseStatus.Failed;
                return;
            }

            // requestType tells the chat request which kind of turn to prepare.
            conversation.chatPart.request.PrepareData(requestType);

            if (!conversation.chatPart.request.IsDataValid())
            {
                conversation.chatPart.response.status = LLMResponseStatus.Failed;
                return;
            }

            // The reply URL embeds conversation.id, so a chat turn depends on that field already
            // holding the conversation's ID.
            RequestHelper requestOptions = new RequestHelper
            {
                Uri = NetworkConnections.URL(NetworkConnections.Service.LMS, LLMConversationReplyRequest.Url(conversation.id)),
                Headers = new Dictionary<string, string>()
                    {
                        { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.LMS) },
                        { "appBundleVersion",  BuildInfo.BUNDLE_VERSION}
                    },
                Body = conversation.chatPart.request,
                EnableDebug = false
            };

            conversation.chatPart.response.status = LLMResponseStatus.Waiting;


            RestClient.Put(requestOptions)
                .Then(response =>
                {
                    conversation.chatPart.response.ReceiveResponse(response.Text);

                    EventsManager.Broadcast(new LLMPostResponseReceiveEvent() { requestSuccessful = true });

                })
                .Catch(ex =>
                {
                    //we protect against any input check error
                    conversation.chatPart.response.ReceiveError(ex);

                    EventsManager.Broadcast(new LLMPostResponseReceiveEvent() { requestSuccessful = false });
                });

        }

        #endregion
    }
}
