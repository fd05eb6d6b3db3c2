// A stand-in for the Melmedex analytics server, which can't be had here: it prints each request
// it receives (method, path and body) and answers 200 OK. Nothing more.
using System;
using System.IO;
using System.Net;

namespace AnalyticsServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Stand-in analytics server listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                    Console.WriteLine(reader.ReadToEnd());
                }
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }
    }
}
