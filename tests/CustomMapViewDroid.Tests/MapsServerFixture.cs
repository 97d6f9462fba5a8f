using GoogleMapsServer;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace CustomMapViewDroid.Tests
{
    /// <summary>
    /// Starts the Google Maps replacement once and points the library's requests at it, as https_proxy
    /// and SSL_CERT_FILE do for the example: the proxy in-process, the certificate into the file that
    /// SSL_CERT_FILE names (tests.runsettings), before the first TLS connection reads it.
    /// </summary>
    public sealed class MapsServerFixture : IDisposable
    {
        private readonly MapsServer _server;
        public MapsServer Server => _server;

        public MapsServerFixture()
        {
            string certificateFile = Environment.GetEnvironmentVariable("SSL_CERT_FILE")
                ?? throw new InvalidOperationException("SSL_CERT_FILE is not set: run the tests with tests.runsettings, as dotnet test does.");
            _server = new MapsServer(Path.Combine(AppContext.BaseDirectory, "places.json"));
            File.WriteAllText(certificateFile, _server.CertificatePem);
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + _server.Port);
        }

        public void Dispose() => _server.Dispose();
    }

    [CollectionDefinition("Maps")]
    public class MapsCollection : ICollectionFixture<MapsServerFixture> { }
}
