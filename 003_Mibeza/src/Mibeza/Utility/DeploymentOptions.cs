/*
 * A ScriptableObject that bundles one deployment's settings: the launch graph, access to debug
 * mode, an endpoint and API key for each network service, privacy defaults and captions.
 * WriteToConfig serialises the asset to JSON with Unity's JsonUtility and loads the result into a
 * config layer.
 */
using UnityEngine;

namespace Mibeza.Utility
{
    [CreateAssetMenu(order = 1, fileName = "DeploymentOptions", menuName = "Mibeza/DeploymentOptions")]
    public class DeploymentOptions : ScriptableObject
    {
        [Tooltip("Used to identify this option from the command line")]
        public string id;
        
        [Tooltip("Launch graph")] 
        public BSNodeGraph launchGraph;

        [Tooltip("Debug Mode - if true debug mode is enabled when the settings title is pressed 5 times")]
        public bool canActivateDebugMode;

        public NetworkServiceInfo Global;

        public NetworkServiceInfo Licensing;
        public NetworkServiceInfo LMS;
        public NetworkServiceInfo SpeechToText;
        public NetworkServiceInfo TextToSpeechAuth;
        public NetworkServiceInfo TextToSpeechHost;
        
        [Header("TTS providers")]
        public NetworkServiceInfo TTS_Azure;
        
        //General privacy settings for the app.
        public Privacy privacy;
        
        public bool captionsEnabled;
        
        public void WriteToConfig(ConfigManager.Layer layer)
        {
            // Writes these deployment options to the given config layer.
            string json = JsonUtility.ToJson(this);
            
            // JsonUtility writes the public and SerializeField fields, so the NetworkServiceInfo
            // and Privacy values reach the layer as nested objects.
            ConfigManager.FromJson(layer, json, true);
        }
    }
}
