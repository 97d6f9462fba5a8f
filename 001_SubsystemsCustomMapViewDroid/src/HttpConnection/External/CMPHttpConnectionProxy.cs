using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Subsystems.HttpConnection.External
{
    /// <summary>
    /// The answer to one request: the body as text (GetAsync) or as bytes (GetPhotoAsync).
    /// </summary>
    public class CMPHttpResponse
    {
        public string ResponseString { get; set; }

        public byte[] ResponseBytes { get; set; }
    }

    //Class introducing a proxy for one GET request: set the URL, build, then fire it
    public class CMPHttpConnectionProxy
    {
        #region Private Properties
        /// <summary>
        /// Shared by every proxy built without a handler, so connections are reused. It follows the
        /// standard proxy settings.
        /// </summary>
        private static readonly HttpClient _sharedClient = new HttpClient();

        private readonly HttpClient _httpClient;
        private string _urlString;
        private Uri _requestUri;
        #endregion


        #region Private Methods
        /// <summary>
        /// Any HTTP answer is returned, error statuses too; null when there is no answer (no URL, a
        /// URL that is not absolute, no connection, a timeout).
        /// </summary>
        private async Task<CMPHttpResponse> SendAsync(bool asBytes)
        {
            if (_requestUri == null)
            {
                return null;
            }

            try
            {
                using (HttpResponseMessage responseMessage = await _httpClient.GetAsync(_requestUri))
                {
                    CMPHttpResponse response = new CMPHttpResponse();
                    if (asBytes)
                    {
                        response.ResponseBytes = await responseMessage.Content.ReadAsByteArrayAsync();
                    }
                    else
                    {
                        response.ResponseString = await responseMessage.Content.ReadAsStringAsync();
                    }
                    return response;
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException || exception is IOException)
            {
                return null;
            }
        }
        #endregion


        #region Lifecycle
        /// <summary>
        /// A null handler uses the shared client.
        /// </summary>
        public CMPHttpConnectionProxy(HttpMessageHandler messageHandler = null)
        {
            _httpClient = messageHandler == null ? _sharedClient : new HttpClient(messageHandler);
        }
        #endregion


        #region Public Methods
        public CMPHttpConnectionProxy URL(string urlString)
        {
            _urlString = urlString;
            return this;
        }

        /// <summary>
        /// Makes the request address from the URL; characters not allowed in a URL, such as spaces,
        /// are percent-encoded.
        /// </summary>
        public CMPHttpConnectionProxy Build()
        {
            Uri.TryCreate(_urlString, UriKind.Absolute, out _requestUri);
            return this;
        }

        public Task<CMPHttpResponse> GetAsync()
        {
            return SendAsync(false);
        }

        /// <summary>
        /// For image answers: the body is kept as bytes in ResponseBytes.
        /// </summary>
        public Task<CMPHttpResponse> GetPhotoAsync()
        {
            return SendAsync(true);
        }
        #endregion
    }
}
