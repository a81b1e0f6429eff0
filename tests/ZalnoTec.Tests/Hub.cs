using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ZalnoTec.Hub;

namespace ZalnoTec.Tests
{
    /// <summary>The hub stand-in, in-process on a free port, with its seed.</summary>
    public sealed class Hub : IDisposable
    {
        readonly WebApplication app;

        public Hub()
        {
            // Port 0 takes a free port; Urls then gives the one actually bound.
            app = HubServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().GetAwaiter().GetResult();
            Url = app.Urls.First();
        }

        public string Url { get; }

        public object Scalar(string sql)
        {
            // One connection per query, closed once the scalar is read.
            using var database = app.Services.GetRequiredService<HubDatabase>().Open();
            return HubDatabase.Scalar(database, sql);
        }

        public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
    }
}
