/*
 * Lazily creates and caches one provider per TTSProvider value, so every Azure request reuses the
 * same AzureTTSProvider.
 */
using System;
using System.Collections.Generic;
namespace Mibeza
{

    public static class TTSProviderFactory
    {
        private static Dictionary<TTSProvider, TTSProviderBase> providers
            = new Dictionary<TTSProvider, TTSProviderBase>();

        public static TTSProviderBase GetProvider(TTSProvider providerType)
        {
            if (!providers.ContainsKey(providerType))
            {
                providers[providerType] = CreateProvider(providerType);
            }
            return providers[providerType];
        }

        /// <summary>
        /// Any value other than Azure throws ArgumentException; nothing is cached then, so each
        /// later request throws again.
        /// </summary>
        private static TTSProviderBase CreateProvider(TTSProvider providerType)
        {
            return providerType switch
            {
                TTSProvider.Azure => new AzureTTSProvider(),
                _ => throw new ArgumentException($"Unknown provider type: {providerType}")
            };
        }
    }
}
