using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mibeza;
using UnityEngine;
using Xunit;

public class ApiRequestTests : IDisposable
{
    private readonly HttpListener server = new HttpListener();
    private int status = 200;
    private string seenPath;
    private string seenApiKey;
    private UserProfileManager manager;

    public ApiRequestTests()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        new Thread(Serve) { IsBackground = true }.Start();

        ConfigManager.HardReset();
        ConfigManager.Set("Licensing/endpoint", $"http://127.0.0.1:{port}");
        ConfigManager.Set("Licensing/apikey", "key-1");
        manager = new GameObject("profile").AddComponent<UserProfileManager>();
        manager.userProfile = new UserProfile { ID = "u1", userType = UserProfile.UserType.Enrolled };
        manager.userProfile.userSessionConfig.classLearnerId = "cl1";
    }

    private void Serve()
    {
        const string body = "{\"classLearnerId\":\"cl1\",\"className\":\"Year 9\",\"dataSharing\":{\"enableDataSharing\":true},"
            + "\"moduleSelection\":[\"unitA(cp1,cp2)\",\"unitB\"]}";
        try
        {
            while (true)
            {
                var context = server.GetContext();
                seenPath = context.Request.Url.PathAndQuery;
                seenApiKey = context.Request.Headers["apikey"];
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(status == 200 ? body : "{\"error\":\"down\"}");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
        catch (Exception)
        {
        }
    }

    private LicenseManager.ErrorCodes? FetchSessionConfig()
    {
        LicenseManager.ErrorCodes? result = null;
        manager.GetConfigSession(code => result = code);
        EngineLoop.RunUntil(() =>
        {
            Thread.Sleep(1);
            return result != null;
        }, 5000);
        return result;
    }

    public void Dispose()
    {
        server.Close();
        ConfigManager.HardReset();
    }

    [Fact]
    public void SessionConfigFromServerUnlocksItsModules()
    {
        Assert.Equal(LicenseManager.ErrorCodes.OK, FetchSessionConfig());

        Assert.Equal("/users/u1/sessionConfig?classLearner=cl1", seenPath);
        Assert.Equal("key-1", seenApiKey);
        var config = manager.userProfile.userSessionConfig;
        Assert.Equal("Year 9", config.className);
        Assert.True(config.dataSharing.enableDataSharing);
        Assert.Equal(new[] { "unitA", "unitB" }, manager.GetUnlockedUnitIDs());
        Assert.Equal(new[] { "cp1", "cp2" }, manager.GetUnlockedCheckpointsForModule("unitA"));
        Assert.Empty(manager.GetUnlockedCheckpointsForModule("unitB"));
    }

    [Fact]
    public void ServerErrorReportsUnknownAndKeepsTheProfile()
    {
        status = 500;

        Assert.Equal(LicenseManager.ErrorCodes.Unknown, FetchSessionConfig());

        Assert.Null(manager.userProfile.userSessionConfig.className);
        Assert.Equal("cl1", manager.userProfile.userSessionConfig.classLearnerId);
    }
}
