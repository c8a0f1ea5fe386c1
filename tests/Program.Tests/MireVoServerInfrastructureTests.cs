using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using MireVo.Server.Infrastructure.WebApi;
using MireVo.Shared.Model;
using Xunit;

namespace Program.Tests
{
    public class MireVoServerInfrastructureTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<string> calls = new List<string>();
        readonly Uri baseUri;
        /// <summary>
        /// Each test sets this before its first request; a null result is served as a 404 with a
        /// plain-text body.
        /// </summary>
        Func<HttpListenerRequest, string, string> answer; // (request, body) -> json, null for 404

        public MireVoServerInfrastructureTests()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so that HttpListener can
            // bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUri = new Uri("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add(baseUri.ToString());
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once Dispose closes the listener; returning ends the
                // serving loop.
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                // The body is read first so that answer can match on the posted credentials.
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                // calls is filled from the serving task under its lock. Each entry holds the
                // method, the path and the Token header, and the tests read the entries by index.
                lock (calls) calls.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " token=" + ctx.Request.Headers["Token"]);
                string json = answer(ctx.Request, body);
                ctx.Response.StatusCode = json == null ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(json ?? "no such instrument");
                ctx.Response.ContentType = json == null ? "text/plain" : "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }

        /// <summary>
        /// currentUTC is in round-trip "o" format; timeout is TimeSpan's default text, e.g.
        /// "01:00:00" for one hour.
        /// </summary>
        static string Token(string signature, TimeSpan timeout) =>
            "{\"signature\":\"" + signature + "\",\"currentUTC\":\"" + DateTime.UtcNow.ToString("o") + "\",\"timeout\":\"" + timeout + "\"}";

        [Fact]
        public async Task InstrumentLogsInAndSendsItsTokenWithEachCall()
        {
            // The login gets a token only when the posted body holds both "SN1" and "pw"; any
            // other body gets an empty object.
            answer = (req, body) => req.Url.AbsolutePath == "/api/token"
                ? (body.Contains("\"SN1\"") && body.Contains("\"pw\"") ? Token("sig1", TimeSpan.FromHours(1)) : "{}")
                : req.Url.AbsolutePath == "/api/instruments/SN1" ? "{\"name\":\"Analyzer\",\"serialNumber\":\"SN1\"}" : null;
            var service = new InstrumentService(baseUri);

            Assert.True(await service.AuthTokenManager.Login("SN1", "pw"));
            InstrumentToken got = await service.Get<InstrumentToken>("api/instruments/SN1");

            Assert.Equal("Analyzer", got.Name);
            // calls[0] is the login POST; calls[1] is the instrument GET, and its Token header
            // carries the token JSON with sig1.
            Assert.Contains("\"signature\":\"sig1\"", calls[1]);
            var missing = await Assert.ThrowsAsync<HttpResponseException>(() => service.Get<InstrumentToken>("api/instruments/SN2"));
            Assert.Equal(HttpStatusCode.NotFound, missing.Response.StatusCode);
            Assert.Equal("no such instrument", await missing.Response.Content.ReadAsStringAsync());
            // An empty path throws WebApiParameterException rather than an HTTP error.
            await Assert.ThrowsAsync<WebApiParameterException>(() => service.Get<InstrumentToken>(""));
        }

        [Fact]
        public async Task TokenNearItsTimeoutIsRefreshedOrDropped()
        {
            string refreshed = Token("sig2", TimeSpan.FromHours(1));
            // A 30-second timeout puts the first token near its end. Every path other than
            // /api/token answers with refreshed, and that includes the validity check.
            answer = (req, body) => req.Url.AbsolutePath == "/api/token" ? Token("sig1", TimeSpan.FromSeconds(30)) : refreshed;
            var manager = new InstrumentService(baseUri).AuthTokenManager;

            Assert.True(await manager.Login("SN1", "pw"));
            Assert.Equal("sig2", (await manager.GetAuthenticationToken()).Signature);
            // The second call is the validity check, sent with the near-timeout token in its
            // header.
            Assert.StartsWith("POST /api/token/isvalid token=", calls[1]);

            // From here the check answers an empty object, so the near-timeout token is dropped
            // instead of replaced.
            refreshed = "{}";
            await manager.SetAuthenticationToken(new InstrumentToken { Signature = "old", CurrentUTC = DateTime.UtcNow, Timeout = TimeSpan.FromSeconds(30) });
            Assert.False(await manager.IsAuthenticated());
            Assert.Null(await manager.GetAuthenticationToken());
        }
    }
}
