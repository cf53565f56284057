using System;
using System.Linq;

namespace HiveServer
{
    /// <summary>
    /// Starts stubs/HiveServer once in this process on 127.0.0.1 with a free port and sets HIVE_SERVER_URL to it,
    /// so ServerClients created afterwards talk to it. Tests keep apart by using their own X-Auth-Token.
    /// </summary>
    internal static class HiveServerHost
    {
        private static readonly Lazy<string> _url = new Lazy<string>(() =>
        {
            var app = Server.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            app.StartAsync().GetAwaiter().GetResult();
            var url = app.Urls.First();
            Environment.SetEnvironmentVariable("HIVE_SERVER_URL", url);
            return url;
        });

        public static string Start() => _url.Value;
    }
}
