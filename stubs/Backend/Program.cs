// Stands in for the game's web backend (its REST API, not in the tree): a console program that answers the
// client's requests on 127.0.0.1 from its own state, kept in memory (and in a JSON file when one is named),
// logging each request on its console.
//
//     dotnet run --project stubs/Backend [-- --port N] [--state FILE] [--settings FILE]
//
// --port 0 takes a free port. The answers are the shapes that the client's Response classes read:
// {"success", "error":{code,message}, "data"}.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Source.Core.WebServices.Responses;

namespace Backend
{
    public static class Program
    {
        private static string Short(string text)
        {
            return text.Length > 300 ? text.Substring(0, 300) + "..." : text;
        }

        public static int Main(string[] args)
        {
            int port = 5080;
            string stateFile = null;
            string settingsFile = Path.Combine(AppContext.BaseDirectory, "BackendSettings.json");

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--state": stateFile = args[i + 1]; break;
                    case "--settings": settingsFile = args[i + 1]; break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
                }
            }

            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            var backend = new Service(BackendSettings.Load(settingsFile),
                Catalog.Load(Path.Combine(AppContext.BaseDirectory, "Data", "GameData.json")), BackendState.Load(stateFile), stateFile);
            var routes = new Routes();
            AccountRoutes.Register(routes);
            UserRoutes.Register(routes);
            ProgressRoutes.Register(routes);
            ClanRoutes.Register(routes);
            FriendRoutes.Register(routes);
            LeaderboardRoutes.Register(routes);
            StoreRoutes.Register(routes);
            ServerRoutes.Register(routes);
            GameRoutes.Register(routes);
            MatchmakerRoutes.Register(routes);
            Push.Register(routes);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Backend listening on http://127.0.0.1:" + port);

            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                if (context.Request.IsWebSocketRequest)
                {
                    // The push service's socket (/pusher)
                    backend.Push.Accept(context);
                    continue;
                }

                Answer(context, routes, backend);
            }

            return 0;
        }

        private static void Answer(HttpListenerContext context, Routes routes, Service backend)
        {
            string path = context.Request.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            int status = 200;
            object answer;
            lock (backend)
            {
                try
                {
                    answer = routes.Run(path, string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body), backend);
                    backend.Save();
                }
                catch (Refusal refusal)
                {
                    status = refusal.Status;
                    answer = new Response { Error = new ErrorResponse { PlatformCode = refusal.Code, Message = refusal.Message } };
                }
                catch (JsonException e)
                {
                    status = 400;
                    answer = new Response { Error = new ErrorResponse { PlatformCode = 400, Message = e.Message } };
                }
            }

            string text = JsonConvert.SerializeObject(answer);
            Console.WriteLine("{0} {1} {2} {3} -> {4} {5}", DateTime.Now.ToString("HH:mm:ss"), context.Request.HttpMethod, path, Short(body), status, Short(text));

            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
