// Stand-in for UnityEngine.Networking's UnityWebRequest (plain: there is no network here). A GET of a file
// path or file:// URL under Application.streamingAssetsPath reads that file; anything else fails with
// ConnectionError. The request finishes on the next frame, so it can be yielded from a coroutine.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            /// <summary>
            /// Never set by this stub, which has no HTTP status; only Success and ConnectionError
            /// occur, whereas Unity reports an HTTP error status here.
            /// </summary>
            ProtocolError,
            DataProcessingError
        }

        private readonly string _url;
        private UnityWebRequestAsyncOperation _operation;

        private UnityWebRequest(string url)
        {
            _url = url;
        }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            }

            _operation = new UnityWebRequestAsyncOperation();
            int sentFrame = Time.frameCount;
            Action complete = null;
            complete = () =>
            {
                if (Time.frameCount == sentFrame)
                {
                    return;
                }

                EngineLoop.EngineUpdate -= complete;
                Finish();
                _operation.Complete();
            };
            EngineLoop.EngineUpdate += complete;
            return _operation;
        }

        private void Finish()
        {
            string path = LocalPath(_url);
            string root = Path.GetFullPath(Application.streamingAssetsPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (path == null || !Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal))
            {
                Fail("Cannot resolve destination host");
                return;
            }

            if (!File.Exists(path))
            {
                Fail("Cannot connect to destination host");
                return;
            }

            downloadHandler.data = File.ReadAllBytes(path);
            result = Result.Success;
        }

        private void Fail(string message)
        {
            result = Result.ConnectionError;
            error = message;
        }

        private static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile)
            {
                return uri.LocalPath;
            }

            return Path.IsPathRooted(url) ? url : null;
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose releases the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
