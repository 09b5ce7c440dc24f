// Stand-in for the Windows Runtime's Windows.Web.Http and for the AsTask extension that .NET for Windows Store
// apps has in namespace System. Windows is the host and does not run here; requests are handed on to
// System.Net.Http.HttpClient, which honours the http_proxy setting.
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Web.Http
{
    public sealed class HttpClient : System.IDisposable
    {
        private readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

        public async Task<HttpResponseMessage> GetAsync(System.Uri uri)
        {
            return new HttpResponseMessage(await client.GetAsync(uri));
        }

        public Task<string> GetStringAsync(System.Uri uri)
        {
            return client.GetStringAsync(uri);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }

    public sealed class HttpResponseMessage
    {
        internal HttpResponseMessage(System.Net.Http.HttpResponseMessage response)
        {
            Content = new HttpContent(response.Content);
        }

        public HttpContent Content { get; }
    }

    public sealed class HttpContent
    {
        private readonly System.Net.Http.HttpContent content;

        internal HttpContent(System.Net.Http.HttpContent content)
        {
            this.content = content;
        }

        public Task<string> ReadAsStringAsync()
        {
            return content.ReadAsStringAsync();
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// A cancelled token ends the returned task with TaskCanceledException.
        /// </summary>
        public static Task<T> AsTask<T>(this Task<T> operation, CancellationToken cancellationToken)
        {
            return operation.WaitAsync(cancellationToken);
        }
    }
}
