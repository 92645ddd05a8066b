/*
 * Checks that fetching the session config from a local HTTP server fills the user profile and
 * unlocks its modules, and that a failed fetch leaves the profile as it was. The constructor
 * points the licensing endpoint and API key at a LocalServer whose handler, Answer, records the
 * request path and apikey header and replies according to the status field. Each test may change
 * status, then calls FetchSessionConfig, which starts the request and pumps EngineLoop until the
 * callback reports a code. Dispose stops the server and resets the config.
 */
using System;
using System.Net;
using System.Threading;
using Mibeza;
using UnityEngine;
using Xunit;

public class ApiRequestTests : IDisposable
{
    private readonly LocalServer server;
    /// <summary>
    /// Starts at 200 so Answer sends the session body; the error test sets 500 before fetching to
    /// get the error body.
    /// </summary>
    private int status = 200;
    private string seenPath;
    private string seenApiKey;
    private UserProfileManager manager;

    public ApiRequestTests()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        server = new LocalServer(Answer);

        ConfigManager.HardReset();
        ConfigManager.Set("Licensing/endpoint", server.Url);
        ConfigManager.Set("Licensing/apikey", "key-1");
        manager = new GameObject("profile").AddComponent<UserProfileManager>();
        manager.userProfile = new UserProfile { ID = "u1", userType = UserProfile.UserType.Enrolled };
        // The request must carry this ID as ?classLearner=cl1, and it must still be there after a
        // failed fetch.
        manager.userProfile.userSessionConfig.classLearnerId = "cl1";
    }

    private (int, string) Answer(HttpListenerRequest request)
    {
        seenPath = request.Url.PathAndQuery;
        seenApiKey = request.Headers["apikey"];
        // In the success body, "unitA(cp1,cp2)" is expected to unlock unitA with checkpoints cp1
        // and cp2, and "unitB" to unlock a unit with no checkpoints.
        return (status, status == 200
            ? "{\"classLearnerId\":\"cl1\",\"className\":\"Year 9\",\"dataSharing\":{\"enableDataSharing\":true},"
                + "\"moduleSelection\":[\"unitA(cp1,cp2)\",\"unitB\"]}"
            : "{\"error\":\"down\"}");
    }

    private LicenseManager.ErrorCodes? FetchSessionConfig()
    {
        LicenseManager.ErrorCodes? result = null;
        manager.GetConfigSession(code => result = code);
        // The one-millisecond sleep gives the server thread time to answer. If the callback never
        // runs within the 5000 limit, result stays null and the test's equality assertion fails.
        EngineLoop.RunUntil(() =>
        {
            Thread.Sleep(1);
            return result != null;
        }, 5000);
        return result;
    }

    public void Dispose()
    {
        server.Dispose();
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
