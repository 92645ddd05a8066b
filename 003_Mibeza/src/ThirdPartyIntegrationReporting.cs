/*
 * Implements IReporting without reporting anything. Every method that takes a callback reports Ok
 * at once, the getters return empty strings, and Name returns a fixed identifier. The members are
 * explicit interface implementations, so they can be called only through an IReporting reference.
 */
using System;
using Mibeza;

public class ThirdPartyIntegrationReporting : IReporting
{
    /// <summary>
    /// The checkpoint and save state are discarded.
    /// </summary>
    void IReporting.Checkpoint(string name, int completionPercentage, string saveState, Action<IReporting.ResultCode> callback)
    {
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    void IReporting.CompleteSession(string moduleID, Action<IReporting.ResultCode> callback)
    {
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    /// <summary>
    /// Empty string rather than null, so callers can use the result without a null check.
    /// </summary>
    string IReporting.GetCurrentSession()
    {
        return "";
    }

    string IReporting.GetCurrentUser()
    {
        return "";
    }

    string IReporting.GetCurrentUserName()
    {
        return "";
    }

    string IReporting.GetLastError()
    {
        return "";
    }

    string IReporting.Name()
    {
        return "ThirdPartyIntegrationReporting";
    }

    /// <summary>
    /// Events are neither queued nor sent; the callback alone reports Ok.
    /// </summary>
    void IReporting.PostEvent(ReportingEvents.Verbs verbs, string subject, string meta, string customisation, Action<IReporting.ResultCode> callback)
    {
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    void IReporting.ResumeSession(string sessionID, Action<IReporting.ResultCode> callback)
    {
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    void IReporting.SignIn(string name, string password, string context, Action<IReporting.ResultCode> callback)
    {
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    /// <summary>
    /// No session is held, so there is nothing to clear.
    /// </summary>
    void IReporting.SignOut()
    {
        
    }

    void IReporting.StartSession(string moduleID, Action<IReporting.ResultCode> callback)
    {
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    void IReporting.TerminateSession(string moduleID, Action<IReporting.ResultCode> callback)
    {
        callback?.Invoke(IReporting.ResultCode.Ok);
    }

    /// <summary>
    /// Nothing is batched, so there is no queue to process.
    /// </summary>
    void IReporting.Update()
    {
    }
    
    void IReporting.Flush(Action<IReporting.ResultCode> callback)
    {
        callback?.Invoke(IReporting.ResultCode.Ok);
    }
}
