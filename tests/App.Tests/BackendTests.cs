/*
 * Builds the backend on a free local port for each test, with the program's string table loaded
 * into it and its shipped accounts, and signs in through ApiSession once with the right password
 * and once with a wrong one; Dispose stops it after every test.
 */
using System;
using App;
using Resources;
using Xunit;
using ZalvaRa.Terminal;

namespace App.Tests
{
    /// <summary>Sign-in through the program's ApiSession against the backend stand-in, started here with its shipped accounts.</summary>
    public class BackendTests : IDisposable
    {
        readonly int Port = ScreenTests.FreePort();
        readonly Backend.Broker broker;

        public BackendTests()
        {
            // This must run before the broker is built, because every backend path, header and
            // JSON key comes from S.Of, which reads the table that Load finds.
            Backend.S.Load(typeof(ApiSession).Assembly);
            broker = new Backend.Broker(Backend.Config.Read(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), Port, 7);
            broker.Start();
        }

        public void Dispose() { broker.Stop(); }

        /// <summary>
        /// "/api" matches HttpServer.ApiPrefix, so the client's calls reach the broker routes in
        /// Dispatch.
        /// </summary>
        TSunucu Server() { return new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() }; }

        [Fact]
        public void SignInTakesTheRightPasswordAndRefusesAWrongOne()
        {
            var session = new ApiSession(Server());
            session.SignIn("demo@example.com", "demo123", null);
            Assert.Equal(StringTable.Tw(), session.GetRole());
            Assert.Equal("100001", session.ServerVersion);

            var refused = Assert.Throws<ApiException>(() => new ApiSession(Server()).SignIn("demo@example.com", "wrong", null));
            // A wrong password surfaces as the status of the backend's ApiError refusal.
            Assert.Equal(401, refused.StatusCode);
        }
    }
}
