/*
 * Reports sessions, checkpoints, logout and activity events to the LMS REST service through the
 * IReporting interface. CreateRequest builds every request with the service URL and headers, and
 * the two PostRequest overloads post it and turn the outcome into a ResultCode. StartSession
 * stores the server's session ID in currentSessionID, ResumeSession sets it directly and SignOut
 * clears it; Checkpoint and the event batches read it when they send. PostEvent only queues events
 * in a QueueBatchingHandler, and Update must be called regularly so batches are released.
 * CompleteSession and Flush force a pass with a time moved ahead by the update interval.
 */
using System;
using System.Collections.Generic;
using Mibeza;
using Proyecto26;
using Mibeza.Utility;
using UnityEngine;
using Mibeza.Content;

public class FENRATRAReporting : IReporting
{
    /// <summary>
    /// Hex colour for the rich-text tag in the logout failure warning.
    /// </summary>
    static string debugColor = "94FF16";
    
    /// <summary>
    /// Null until StartSession succeeds or ResumeSession is called, and empty after SignOut.
    /// </summary>
    private string currentSessionID;
    
    /// <summary>
    /// Arguments follow the order used in SetNetworkParams: a 3-second update interval, batches of
    /// up to 10 events and a queue of up to 1000.
    /// </summary>
    private QueueBatchingHandler<Event> managedQueueBatchingHandler = new QueueBatchingHandler<Event>(3, 10, 1000);

    // ---------------  REQUEST FACTORY FUNCTIONS
    
    private static RequestHelper CreateRequest(string uri)
    {
        // The uri is a relative path joined to the LMS base URL. The session token is read at each
        // call, so requests always carry the current token.
        RequestHelper request = new RequestHelper
        {
            Uri = NetworkConnections.URL(NetworkConnections.Service.LMS, uri),
            Headers = new Dictionary<string, string>
            {
                {"apikey", NetworkConnections.ApiKey(NetworkConnections.Service.LMS)},
                 {"sessiontoken", AppSettings.Persistent.deviceSessionToken},
                 {"appBundleVersion", BuildInfo.BUNDLE_VERSION},
            }
        };
        return request;
    }
    
    
    private static void PostRequest<T>(RequestHelper request, Action<IReporting.ResultCode, T> callback)
    { 
        // On failure the callback receives default(T), which is null for the response classes
        // here, so callers must check the code before reading the response.
        RestClient.Post<T>(request)
            .Then(
                response =>
                {
                    BSLogger.Log($"FENRATRAReporting: PostRequest {request.Uri} with body '{request.BodyString}'", BSLogger.LogClassification.Network);
                    callback?.Invoke(IReporting.ResultCode.Ok, response); 
                }
            )
            .Catch(
                (ex) =>
                {
                    Debug.LogWarning($"FENRATRA Reporting exception while sending request to {request.Uri} with body '{request.BodyString}'. Message = {ex.Message}");
                    callback?.Invoke(IReporting.ResultCode.Fail, default); 
                }
            );
    }
    
    private static void PostRequest(RequestHelper request, Action<IReporting.ResultCode> callback)
    {
        // Used where the response body is not needed; only success or failure reaches the
        // callback.
        RestClient.Post(request)
            .Then(
                response =>
                {
                    callback?.Invoke(IReporting.ResultCode.Ok); 
                }
            )
            .Catch(
                (ex) =>
                {
                    Debug.LogWarning($"FENRATRA Reporting exception while sending request to {request.Uri} with body '{request.BodyString}'. Message = {ex.Message}");
                    callback?.Invoke(IReporting.ResultCode.Fail); 
                }
            );
    }

    // ---------------- API interface
    
    public string Name()
    {
        return "mibeza";
    }

    public void SignIn(string name, string password, string context, Action<IReporting.ResultCode> callback)
    {
        BSLogger.Log($"FENRATRAReporting: Login {name}, {context}", BSLogger.LogClassification.Network);
    }

    public void SignOut()
    {
        BSLogger.Log("FENRATRAReporting: Logout", BSLogger.LogClassification.Network);
        
        // Cleared before the request, so the session is dropped whether or not logout succeeds.
        currentSessionID = "";

        // The result is only logged; nothing here retries.
        PostRequest<PostUserAppLogoutResponse>(CreateRequest(PostUserAppLogoutRequest.APICALL(UserProfileManager.Instance.userProfile.ID)), 
            (IReporting.ResultCode code, PostUserAppLogoutResponse response) => {

                if (code == IReporting.ResultCode.Ok)
                {
                    BSLogger.Log("FENRATRAReporting: Logout success", BSLogger.LogClassification.Network);
                }
                else
                {
                    //we just accept failure as we are logging out anyway
                    Debug.LogWarning($"<color=#{debugColor}>FENRATRAReporting: Logout failed</color>");
                }
            });
    }
    
    public void StartSession(string moduleID, Action<IReporting.ResultCode> callback)
    {
        string userID =  UserProfileManager.Instance.userProfile.ID;
        //utilize only the .classLearnerId property as we want the latest classLearnerId but if we look at the userProfile.currentClassLearnerID, it could be stale
        string classLearner = UserProfileManager.Instance.userProfile.userSessionConfig.classLearnerId;

        // Offline, no request is made and currentSessionID keeps its old value. The callback is
        // invoked without a null check, so callers must pass one.
        if (!AppSettings.Features.Internet)
        {
            Debug.LogWarning("No internet this call will be ignored for now");
            callback.Invoke(IReporting.ResultCode.Fail); 
        }
        else
        {
            RequestHelper request = CreateRequest(PostSessionRequest.APICALL());
            // Assignment and unit are read from ContentTracker when the call is made.
            request.Body = new PostSessionRequest
            {
                               user = userID,
                               module = moduleID,
                                deviceType = AppSettings.Platform.ToString(),
                                classLearner = classLearner,
                                assignment = ContentTracker.selectedAssignmentID,
                                unit = ContentTracker.selectedUniquePathwayUnitID,
            };

            PostRequest<PostSessionResponse>(request, (IReporting.ResultCode code, PostSessionResponse response) => {

                if(code == IReporting.ResultCode.Ok)
                {
                    // Stored only on success; after a failure the previous session ID stays in
                    // place.
                    currentSessionID = response.sessionID;
                    BSLogger.Log($"FENRATRAReporting: StartSession {response.sessionID} : module {moduleID} with user {userID} & classLearner {classLearner}", BSLogger.LogClassification.Network);
                }

                callback.Invoke(code);
            });            
        }
    }
    
    /// <summary>
    /// Sets the session locally without contacting the server.
    /// </summary>
    public void ResumeSession(string sessionID, Action<IReporting.ResultCode> callback = null)
    {
        BSLogger.Log($"FENRATRAReporting: ResumeSession {sessionID}", BSLogger.LogClassification.Network);
            
        currentSessionID = sessionID;
        
        if( callback != null)
            callback(IReporting.ResultCode.Ok);
    }

    /// <summary>
    /// Only saveState is sent, as the snapshot; name and completionPercentage are not part of the
    /// request. Unlike StartSession and PostEvent, this does not check the Internet flag.
    /// </summary>
    public void Checkpoint(string name, int completionPercentage, string saveState, Action<IReporting.ResultCode> callback = null)
    {
        RequestHelper request = CreateRequest(PostSessionStateRequest.APICALL(currentSessionID));
        request.Body = new PostSessionStateRequest { snapshot = saveState };

        PostRequest<PostSessionStateResponse>(
            request, (IReporting.ResultCode code, PostSessionStateResponse response) => {

                // Logged for both Ok and Fail.
                BSLogger.Log($"FENRATRAReporting: PostSessionState {currentSessionID}", BSLogger.LogClassification.Network);
                callback?.Invoke(code);
            });
    }

    public void SetNetworkParams(int updateTimeInSecs, int maxBatchSize, int maxQueueSize)
    {
        // Replacing the handler while events are pending would drop them, so the change is
        // refused.
        if (managedQueueBatchingHandler.CurrentSize != 0)
        {
            Debug.LogError("managedQueueBatchingHandler - Pending events: cannot reinit batching handler");
            return;
        }
        
        managedQueueBatchingHandler = new QueueBatchingHandler<Event>(updateTimeInSecs, maxBatchSize, maxQueueSize);
    }
    
    public void PostEvent(ReportingEvents.Verbs verbs, string context, string meta,
        string customisation, Action<IReporting.ResultCode> callback)
    {
        BSLogger.Log($"FENRATRAReporting: PostEvent {verbs}, {context}", BSLogger.LogClassification.Network);

        // Offline events are discarded, not queued for later.
        if(!AppSettings.Features.Internet)
        {
            Debug.LogWarning("No internet this call will be ignored for now");
            callback?.Invoke(IReporting.ResultCode.Fail);
            return;
        }
        
        // Time is Unix epoch milliseconds. The verb is the enum name passed through CamelCase.
        // Assignment and unit are filled only while StepSequencer reports being inside content,
        // and are null otherwise.
        Event e = new Event
        {
            time = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
            verb = TextUtils.CamelCase(verbs.ToString()),
            subject = context,
            customisation = customisation,
            meta = meta,
            classLearner = UserProfileManager.Instance.userProfile.userSessionConfig.classLearnerId,
            assignment = StepSequencer.Instance.InsideContent()? ContentTracker.selectedAssignmentID : null,
            unit = StepSequencer.Instance.InsideContent()? ContentTracker.selectedUniquePathwayUnitID : null,
        };
        
        managedQueueBatchingHandler.Push(e);
        
        // Ok means the event was queued, not that it was delivered.
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    public void Update()
    {
        ProcessQueue(Time.time);
    }
    
    private void ProcessQueue(float time)
    {
        // The handler calls this lambda with a batch when it decides one is due. The session ID is
        // read when the batch is sent, not when each event was created, so events queued before a
        // session change are sent under the new session.
        managedQueueBatchingHandler.ProcessQueue((List<Event> events) =>
            {
                BSLogger.Log($"FENRATRAReporting: ProcessQueue {events.Count} events", BSLogger.LogClassification.Network);

                // The path is always "events/"; the session ID travels in the body.
                RequestHelper request = CreateRequest(PostSessionEventRequest.APICALL(currentSessionID));
                request.Body = new PostSessionEventRequest
                {
                    deviceType = AppSettings.Platform.ToString(),
                    events = events,
                    sessionID = currentSessionID,
                };
            
                // The result is only logged; nothing in this callback puts the batch back in the
                // queue.
                PostRequest(request, (IReporting.ResultCode code) =>
                    {
                        BSLogger.Log("FENRATRAReporting Post request completed with status: " + code.ToString(), BSLogger.LogClassification.Network);
                    }
                );
            
            }, time);
    }
    
    

    public void CompleteSession(string moduleID, Action<IReporting.ResultCode> callback)
    {
        //we force processqueue with a future time to make sure any pending event is sent
        ProcessQueue(Time.time + managedQueueBatchingHandler.UpdateTimeInSecs);
        // Reports Ok at once, before the forced batch post has finished.
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    public void Flush(Action<IReporting.ResultCode> callback)
    {
        //we force processqueue with a future time to make sure any pending event is sent
        ProcessQueue(Time.time + managedQueueBatchingHandler.UpdateTimeInSecs);

        // As in CompleteSession, Ok is returned without waiting for the post.
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    public void TerminateSession(string moduleID, Action<IReporting.ResultCode> callback)
    {
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    public string GetLastError()
    {
        // Always empty; no error is recorded anywhere in this class.
        return "";
    }

    public string GetCurrentSession()
    {
        return currentSessionID;
    }

    public string GetCurrentUser()
    {
        return UserProfileManager.Instance.userProfile.ID;
    }
    
    public string GetCurrentUserName()
    {
        return UserProfileManager.Instance.userProfile.displayName;
    }

    
    
        // --------------- FENRATRA REST API CALL POINTS -----------------
 
    // POST /sessions
    [Serializable]
    class PostSessionRequest
    {
        /// <summary>
        /// Field names become the JSON keys of the request body.
        /// </summary>
        public string user;
        public string module;
        public string deviceType;
        public string classLearner;
        public string assignment;
        public string unit;

        /// <summary>
        /// Relative path; CreateRequest joins it to the LMS base URL.
        /// </summary>
        public static string APICALL()
        {
            return $"sessions";
        }
    }

    [Serializable]
    public class PostSessionResponse
    {
        /// <summary>
        /// Copied into currentSessionID by StartSession on success.
        /// </summary>
        public string sessionID;
    }

    // POST /sessions/{session_id}/state
    [Serializable]
    public class PostSessionStateRequest
    {
        public string snapshot;

        public static string APICALL(string sessionID)
        {
            return $"sessions/{sessionID}/state";
        }
    }

    [Serializable]
    public class PostSessionStateResponse
    {
        /// <summary>
        /// Only status text; Checkpoint passes on the result code and never reads this.
        /// </summary>
        public string message;
    }
    
    // POST /users/:userid/app-logout
    [Serializable]
    public class PostUserAppLogoutRequest
    {
        public static string APICALL(string userID)
        {
            // Built from the profile ID at logout.
            return $"users/{userID}/app-logout";
        }
    }
    
    /// <summary>
    /// Empty because the logout response content is never read.
    /// </summary>
    [Serializable]
    public class PostUserAppLogoutResponse
    {
        
    }
    
    // GET /sessions/{session_id}

    [Serializable]
    public class GetSessionResponse
    {
        public string user;
        public string module;
        public string created;
        public string updated;
        public string deviceType;
        public string checkPoints;
        public string userAvatar;
    }

    
    // POST /events 
    [Serializable]
    public class Event
    {
        /// <summary>
        /// Filled by PostEvent with Unix epoch milliseconds.
        /// </summary>
        public long time;
        public string verb;
        public string subject;
        public string customisation; // heavy equivalent to meta;
        public string meta;
        public string classLearner; // mandatoty to report activity
        public float result; // for now discarded
        public string assignment;
        public string unit;
    }

    [Serializable]
    public class PostSessionEventRequest
    {
        public string deviceType;
        public string sessionID;
        /// <summary>
        /// One batch released by the queue handler.
        /// </summary>
        public List<Event> events;

        public static string APICALL(string sessionID)
        {
            return $"events/";
        }
    }
    
    [Serializable]
    public class PostSessionEventResponse
    {
        public string message;
    }

}
