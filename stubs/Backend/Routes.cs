// Stands in for the game's web backend: its endpoints. Each area of the API registers its own routes (a file a
// area: accounts, user data, progress, clans, friends, leaderboard, store); a route's "{0}" takes one path segment.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Source.Core.WebServices.Responses;

namespace Backend
{
    /// <summary>
    /// One request: its path's arguments, its JSON body, and the user its "auth" names (when the route asks for one).
    /// </summary>
    public sealed class Call
    {
        public Service Backend;
        public JObject Body;
        public string[] Args;
        public Account User;

        public BackendState State => Backend.State;

        public JToken Data => Body["data"] ?? new JObject();

        public int Arg(int index)
        {
            int value;
            if (!int.TryParse(Args[index], out value))
            {
                throw new Refusal(400, 400, "Not a number: " + Args[index]);
            }

            return value;
        }
    }

    public delegate object Handler(Call call);

    /// <summary>
    /// A refused request: the answer's "error" (code, message) with the HTTP status it goes back with.
    /// </summary>
    public sealed class Refusal : Exception
    {
        public Refusal(int status, int code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public int Status { get; }

        public int Code { get; }
    }

    public sealed class Routes
    {
        private readonly List<(string[] Segments, bool Authenticated, Handler Handler)> _routes = new List<(string[], bool, Handler)>();

        /// <summary>
        /// A route whose body carries the user's "auth" (user_id and the user_token that /account/access issued).
        /// </summary>
        public void User(string pattern, Handler handler)
        {
            _routes.Add((pattern.Trim('/').Split('/'), true, handler));
        }

        /// <summary>
        /// A route that checks no user token (accounts, game servers).
        /// </summary>
        public void Open(string pattern, Handler handler)
        {
            _routes.Add((pattern.Trim('/').Split('/'), false, handler));
        }

        public object Run(string path, JObject body, Service backend)
        {
            string[] segments = path.Trim('/').Split('/');

            foreach (var route in _routes)
            {
                var args = new List<string>();
                if (!Matches(route.Segments, segments, args))
                {
                    continue;
                }

                var call = new Call { Backend = backend, Body = body, Args = args.ToArray() };
                if (route.Authenticated)
                {
                    call.User = backend.Authenticate(body["auth"]);
                }

                object answer = route.Handler(call) ?? new Response();
                if (answer is Response response)
                {
                    response.APISuccess = true;
                }

                return answer;
            }

            throw new Refusal(404, 404, "No such endpoint: " + path);
        }

        private static bool Matches(string[] pattern, string[] segments, List<string> args)
        {
            if (pattern.Length != segments.Length)
            {
                return false;
            }

            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i] == "{0}")
                {
                    args.Add(segments[i]);
                }
                else if (pattern[i] != segments[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
