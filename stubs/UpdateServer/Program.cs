// Stand-in for the vendor's update server, which can't be had here. It listens on port 8080 of
// this machine (or the port given as the first argument), answers for any host, as requests come
// through http_proxy, and serves the files beside it by their path; anything else is 404.
using System;
using System.IO;
using System.Net;

namespace UpdateServer
{
    static class Program
    {
        static void Main(string[] argv)
        {
            string port = (argv.Length > 0) ? argv[0] : "8080";
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            Console.WriteLine("Update server stand-in listening on port " + port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string name = Path.GetFileName(context.Request.Url.AbsolutePath);
                string file = Path.Combine(folder, name);
                byte[] body;
                if ((name == "vbl.txt" || name == "itfw.html") && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                }
                else
                {
                    context.Response.StatusCode = 404;
                    body = new byte[0];
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url + " " + context.Response.StatusCode);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
