/*
 * Pairs one network service's endpoint with its API key for the serialised deployment settings.
 */
using System;

namespace Mibeza.Utility
{
    [Serializable]
    public class NetworkServiceInfo
    {
        public string endpoint;
        public string apikey;
    }
}
