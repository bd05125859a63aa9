/*
 * Drives the device-registry client through the gateway's own service wiring, with the HTTP
 * traffic answered by FakeHttpHandler. One test checks that an expired access token is renewed
 * once and the call repeated. The other checks how a registry error body is turned into an
 * exception.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using RalroDex.Core;

namespace RalroDex.Tests;

public class DevicesClientTests
{
    [Fact]
    public async Task ExpiredSessionIsRefreshedOnceAndTheCallRetried()
    {
        // Refresh calls must carry the stored refresh token "r-old". The device list answers only
        // when the bearer token is "new" and gives 401 otherwise, so the first list call always
        // fails.
        var handler = new FakeHttpHandler(req =>
        {
            var path = req.RequestUri!.AbsolutePath;
            if (path == "/trpc/auth.refresh")
            {
                Assert.Contains("\"refreshToken\":\"r-old\"", req.Content!.ReadAsStringAsync().Result);
                return Json("""{"result":{"data":{"accessToken":"new","refreshToken":"r-new"}}}""");
            }

            Assert.Equal("/trpc/fiscal.devices.list", path);
            return req.Headers.Authorization!.Parameter == "new"
                ? Json("""{"result":{"data":[{"id":"6f1c2d3e-4b5a-4c6d-8e7f-901234567890","ibfm":"AB1","fmSignature":"FM1","factoryId":"F1"}]}}""")
                : new HttpResponseMessage(HttpStatusCode.Unauthorized);
        });
        // Both named clients get the same handler, so the refresh request and the list requests
        // are recorded in one list.
        using var gw = new TestGateway(FiscalServerFixture.Port, s =>
        {
            s.AddHttpClient("DalvetecFiscalDevicesHttpClient").ConfigurePrimaryHttpMessageHandler(() => handler);
            s.AddHttpClient("DalvetecAuthHttpClient").ConfigurePrimaryHttpMessageHandler(() => handler);
        });
        var sessions = gw.Get<IUserSessionStore>();
        sessions.Write(new DalvetecAuthTokens("old", "r-old"));

        var devices = await gw.Get<IDalvetecFiscalDevicesClient>().ListDevicesAsync();

        Assert.Equal(new FiscalDeviceListItem(TestGateway.DeviceGuid, "AB1", "FM1", "F1"), Assert.Single(devices));
        Assert.Equal(new DalvetecAuthTokens("new", "r-new"), sessions.Read());
        // Three requests: the rejected list call, the refresh, and the retried list call. A second
        // refresh or retry would raise the count.
        Assert.Equal(3, handler.Requests.Count);
    }

    [Fact]
    public async Task RegistryErrorBodyIsShownToTheUser()
    {
        // Every request gets a 403 with a tRPC-style error body.
        var handler = new FakeHttpHandler(_ => Json("""{"error":{"message":"You do not have permission to access this resource","data":{"code":"FORBIDDEN"}}}""", HttpStatusCode.Forbidden));
        using var gw = new TestGateway(FiscalServerFixture.Port, s =>
            s.AddHttpClient("DalvetecFiscalDevicesHttpClient").ConfigurePrimaryHttpMessageHandler(() => handler));
        gw.Get<IUserSessionStore>().Write(new DalvetecAuthTokens("a", "r"));

        var ex = await Assert.ThrowsAsync<DalvetecFiscalDevicesException>(() =>
            gw.Get<IDalvetecFiscalDevicesClient>().RegisterDeviceAsync(new FiscalHardwareIdentity("A", "B", "C")));

        // The user message is not the server's own text, and the tRPC code is kept alongside it.
        Assert.Equal("You do not have permission to manage fiscal devices for this organization.", ex.UserMessage);
        Assert.Equal("FORBIDDEN", ex.TrpcCode);
    }

    private static HttpResponseMessage Json(string body, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
}
