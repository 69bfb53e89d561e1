/*
 * Gives tests a fresh store file and a Bot API server running in-process, with TELEGRAM_API_URL
 * pointed at it so that TelegramClient calls land there. Write, Sent and Webhook use the server's
 * /user routes to post a user's message, read what the bot sent, and read the webhook set for a
 * token. Test parallelization is switched off for the assembly because the store and the
 * environment variable are shared by the whole process.
 */
using CALRIBEX.LANVARO.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using TelegramBotApi;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Telegram server
    /// A fresh store, and the Bot API stand-in in-process on a free loopback port with TELEGRAM_API_URL pointing at it
    /// </summary>
    public sealed class TelegramServer : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly WebApplication server;

        public TelegramServer()
        {
            this.Database = TelegramServer.FreshStore();
            // Port 0 lets the system pick a free port; the real address is known only after Start,
            // from Urls.
            this.server = BotApiServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            this.server.Start();
            this.Address = this.server.Urls.First();
            // TelegramClient reads this variable in its constructor, so only clients built after
            // this point use this server.
            Environment.SetEnvironmentVariable("TELEGRAM_API_URL", this.Address);
        }

        public string Database { get; }

        public string Address { get; }

        public static string FreshStore()
        {
            // A new GUID name on each call keeps tests from sharing a database. Open disposes the
            // previous context, so the store switches to this file at once.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            EntityStore.Open(file);
            return file;
        }

        /// <summary>
        /// Write
        /// A user's message to the bot of the token
        /// </summary>
        public void Write(string token, object message)
        {
            Http.PostAsJsonAsync(this.Address + "/user/" + token + "/message", message).Result.EnsureSuccessStatusCode();
        }

        public Dictionary<string, string>[] Sent(string token)
        {
            return Http.GetFromJsonAsync<Dictionary<string, string>[]>(this.Address + "/user/" + token + "/sent").Result;
        }

        public string Webhook(string token)
        {
            // The answer is read as a map and its url entry taken; the Telegram tests expect an
            // empty string when no webhook is set.
            return Http.GetFromJsonAsync<Dictionary<string, string>>(this.Address + "/user/" + token + "/webhook").Result["url"];
        }

        public void Dispose()
        {
            // The server is stopped before its database file is deleted.
            this.server.DisposeAsync().AsTask().Wait();
            File.Delete(this.Database);
        }
    }
}
