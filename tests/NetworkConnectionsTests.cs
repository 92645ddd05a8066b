/*
 * Checks how service addresses resolve from layered configuration: deployment options written to
 * the static layer supply each service's endpoint and key, and a later persistent-layer value for
 * the LMS endpoint replaces only that field. The Licensing endpoint and the LMS key keep their
 * static values.
 */
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using Xunit;

public class NetworkConnectionsTests
{
    [Fact]
    public void UrlJoinsTheDeployedEndpointUntilTheServerConfigReplacesIt()
    {
        EngineLoop.Reset();
        ConfigManager.HardReset();
        var options = ScriptableObject.CreateInstance<DeploymentOptions>();
        options.LMS = new NetworkServiceInfo { endpoint = "http://127.0.0.1:5000/lms", apikey = "key-1" };
        options.Licensing = new NetworkServiceInfo { endpoint = "http://127.0.0.1:5000/lic" };
        options.WriteToConfig(ConfigManager.Layer.Static);

        Assert.Equal("http://127.0.0.1:5000/lms/llm/chat", NetworkConnections.URL(NetworkConnections.Service.LMS, "llm/chat"));
        Assert.Equal("key-1", NetworkConnections.ApiKey(NetworkConnections.Service.LMS));

        ConfigManager.FromJson(ConfigManager.Layer.Persistent, "{\"LMS\": {\"endpoint\": \"http://127.0.0.1:6000/v2\"}}");

        Assert.Equal("http://127.0.0.1:6000/v2/users", NetworkConnections.URL(NetworkConnections.Service.LMS, "users"));
        Assert.Equal("http://127.0.0.1:5000/lic", NetworkConnections.EndPoint(NetworkConnections.Service.Licensing));
        Assert.Equal("key-1", NetworkConnections.ApiKey(NetworkConnections.Service.LMS));
    }
}
