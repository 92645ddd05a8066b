using System;

/// <summary>
/// Specialized exception that can be used to reflect exceptions that happen because
/// of bad authoring and should be reported to mibeza.  To report local and remote
/// these errrors should looked as a special class of excpetion.  It is distinguished
/// from a regular exception that might be bug we should never see.
/// </summary>
public class MibezaErrorException: Exception
{
    private readonly string customStackTrace;
        
    /// <summary>
    /// The stack trace passed in replaces the one captured at throw, so reports show the authoring
    /// location.
    /// </summary>
    public MibezaErrorException(string message, string customStackTrace) : base(message)
    {
        this.customStackTrace = customStackTrace;
    }

    public override string StackTrace => customStackTrace;
}
