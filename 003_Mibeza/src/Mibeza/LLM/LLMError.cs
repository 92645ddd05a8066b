/*
 * Error details read from a failed reply's JSON body by ReceiveError.
 */
using System;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMError {
        public string code;
        public string msg;
        public string statusCode;
    }
}
