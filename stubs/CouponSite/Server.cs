// Stands in for the coupon web site: a static HTTP server on 127.0.0.1 that serves a folder by the
// request's path, whatever host the request names, so that http_proxy can point the app's fixed
// address at it. Usage: CouponSite FOLDER PORT
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CouponSite
{
    public static class Server
    {
        /// <summary>
        /// Serves the folder in the background on the port (0: a free one); returns the port.
        /// </summary>
        public static int Start(string folder, int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                    _ = Serve(await listener.AcceptTcpClientAsync(), folder);
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static async Task Serve(TcpClient client, string folder)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream);
                string target = (await reader.ReadLineAsync()).Split(' ')[1];
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                {
                }
                string path = new Uri(new Uri("http://site/"), target).AbsolutePath;
                string file = Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/'));
                bool found = File.Exists(file);
                byte[] body = found ? File.ReadAllBytes(file) : new byte[0];
                string head = found ? "200 OK" : "404 Not Found";
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 " + head + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                await stream.WriteAsync(body);
            }
        }

        public static void Main(string[] args)
        {
            Console.WriteLine("coupon site: " + args[0] + " on 127.0.0.1:" + Start(args[0], int.Parse(args[1])));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
