// Stand-in for the host maps.googleapis.com as reached through https_proxy: a proxy on 127.0.0.1
// that answers CONNECT for that host alone and then speaks TLS under a certificate for it, made at
// start-up (its key never leaves memory); clients trust it through SSL_CERT_FILE. The requests
// inside the tunnel are answered by MapsApi.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GoogleMapsServer
{
    public sealed class MapsServer : IDisposable
    {
        public const string Host = "maps.googleapis.com";

        private readonly TcpListener _listener;
        private readonly X509Certificate2 _certificate;
        private readonly MapsApi _api;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>The certificate (no key) in PEM, the file SSL_CERT_FILE names.</summary>
        public string CertificatePem => _certificate.ExportCertificatePem();
        /// <summary>While true, each request read is dropped with its connection, unanswered (the network is gone).</summary>
        public bool Offline { get; set; }

        public MapsServer(string placesPath, int port = 0)
        {
            _api = new MapsApi(placesPath);
            using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new CertificateRequest("CN=" + Host, key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(Host);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                _certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _ = AcceptAsync();
        }

        public void Dispose() => _listener.Stop();

        public static void Main(string[] args)
        {
            int at = Array.IndexOf(args, "--port");
            string certificatePath = Array.IndexOf(args, "--cert") is int c && c >= 0 && c + 1 < args.Length ? args[c + 1] : "maps-googleapis.pem";
            var server = new MapsServer(Path.Combine(AppContext.BaseDirectory, "places.json"), at >= 0 ? int.Parse(args[at + 1]) : 0);
            File.WriteAllText(certificatePath, server.CertificatePem);
            Console.WriteLine($"Google Maps replacement listening on 127.0.0.1:{server.Port}; certificate for {Host} in {Path.GetFullPath(certificatePath)}");
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception exception) when (exception is ObjectDisposedException || exception is SocketException) { return; }
                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string[] request = await ReadHeadAsync(stream);
                    if (request == null)
                        return;
                    if (request[0] != "CONNECT" || !string.Equals(request[1], Host + ":443", StringComparison.OrdinalIgnoreCase))
                    {
                        await WriteAsync(stream, 403, "text/plain", Encoding.UTF8.GetBytes("Only CONNECT " + Host + ":443 is served here."));
                        return;
                    }
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                    using (var tls = new SslStream(stream))
                    {
                        // The handshake offers no ALPN protocols, so clients speak HTTP/1.1 only,
                        // whereas the real host also negotiates HTTP/2.
                        await tls.AuthenticateAsServerAsync(_certificate);
                        while ((request = await ReadHeadAsync(tls)) != null && !Offline)
                        {
                            var (status, contentType, body) = request[0] == "GET" ? _api.Answer(request[1]) : (405, "text/plain", new byte[0]);
                            await WriteAsync(tls, status, contentType, body);
                        }
                    }
                }
                catch (Exception exception) when (exception is IOException || exception is AuthenticationException || exception is SocketException) { }
            }
        }

        /// <summary>Reads a request's head (GETs and CONNECTs have no body); gives the request line's parts, or null at the end of the stream.</summary>
        private static async Task<string[]> ReadHeadAsync(Stream stream)
        {
            var line = new StringBuilder();
            string requestLine = null;
            byte[] one = new byte[1];
            while (await stream.ReadAsync(one) == 1)
            {
                if (one[0] != '\n')
                {
                    line.Append((char)one[0]);
                    continue;
                }
                string text = line.ToString().TrimEnd('\r');
                line.Clear();
                if (text.Length > 0)
                    requestLine ??= text;
                else if (requestLine != null)
                    return requestLine.Split(' ');
            }
            return null;
        }

        private static async Task WriteAsync(Stream stream, int status, string contentType, byte[] body)
        {
            // The reason phrase is the HttpStatusCode name, so 404 reads NotFound and 405
            // MethodNotAllowed rather than the usual Not Found and Method Not Allowed.
            string head = $"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: {contentType}\r\nContent-Length: {body.Length}\r\n\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
            await stream.WriteAsync(body);
            await stream.FlushAsync();
        }
    }
}
