// Stands in for Silverlight's Dispatcher (the one UI thread, whose queue the host runs) and its
// System.Net.WebClient, which buffers the whole response before it raises its events there.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static int openRequests;

        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        /// <summary>
        /// Runs work off the UI thread, then the action it gives back on the queue.
        /// </summary>
        internal static void Run(Func<Task<Action>> work)
        {
            openRequests++;
            Task.Run(work).ContinueWith(done => queue.Add(() =>
            {
                openRequests--;
                done.Result();
            }));
        }

        /// <summary>
        /// The host's call: runs the queue until nothing is queued and no request is open. An
        /// exception raises Application.UnhandledException and, unless handled, ends the app.
        /// </summary>
        public static void RunUntilIdle()
        {
            Action next;
            while (queue.TryTake(out next, openRequests > 0 ? -1 : 0))
            {
                try
                {
                    next();
                }
                catch (Exception) when (Application.Current.Handle())
                {
                }
            }
        }
    }
}

namespace System.Net
{
    public class WebClient
    {
        private static readonly HttpClient http = new HttpClient();

        public event OpenReadCompletedEventHandler OpenReadCompleted;

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        public void OpenReadAsync(Uri address)
        {
            OpenReadAsync(address, null);
        }

        /// <summary>
        /// An HTTP error status or a failed connection comes back as Error.
        /// </summary>
        public void OpenReadAsync(Uri address, object userToken)
        {
            Dispatcher.Run(async () =>
            {
                byte[] body = null;
                Exception error = null;
                try
                {
                    body = await http.GetByteArrayAsync(address);
                }
                catch (Exception e)
                {
                    error = e;
                }
                return () =>
                {
                    if (body != null)
                        DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(100, userToken));
                    OpenReadCompleted?.Invoke(this, new OpenReadCompletedEventArgs(body == null ? null : new MemoryStream(body), error, userToken));
                };
            });
        }
    }

    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);

    public class OpenReadCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal OpenReadCompletedEventArgs(Stream result, Exception error, object userState)
            : base(error, false, userState)
        {
            Result = result;
        }

        public Stream Result { get; }
    }

    public delegate void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e);

    public class DownloadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DownloadProgressChangedEventArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }
    }
}
