// Stand-in for Telegram's Bot API server (written from the Bot API's documentation, not Telegram's code): on loopback,
// address from --urls (default http://127.0.0.1:8081). Bots call /bot{token}/{method} as they would call Telegram; the user's
// side posts messages to a bot (POST /user/{token}/message) and reads what the bot sent (GET /user/{token}/sent) and its webhook.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace TelegramBotApi
{
    /// <summary>
    /// Bot API server
    /// </summary>
    public static class BotApiServer
    {
        public static void Main(string[] args)
        {
            BotApiServer.Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(i => i.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);

            if (builder.Configuration["urls"] == null)
            {
                builder.WebHost.UseUrls("http://127.0.0.1:8081");
            }

            var app = builder.Build();
            var bots = new ConcurrentDictionary<string, BotState>();
            var updateId = 0;

            // Any token is accepted and gets empty state, unlike Telegram, which answers 401
            // Unauthorized for an unknown token.
            app.MapPost("/bot{token}/{method}", async (string token, string method, HttpRequest request) =>
            {
                var bot = bots.GetOrAdd(token, i => new BotState());
                var parameters = await BotApiServer.ReadParameters(request);

                lock (bot)
                {
                    switch (method)
                    {
                        case "getUpdates" when bot.Webhook != null:
                            return BotApiServer.Error(409, "Conflict: can't use getUpdates method while webhook is active; use deleteWebhook to delete the webhook first");
                        case "getUpdates":
                            parameters.TryGetValue("offset", out var offset);
                            // The limit and timeout parameters are ignored: at most 100 updates
                            // come back at once, with no long polling. A negative offset removes
                            // nothing here, whereas Telegram uses it to return updates from the
                            // end of the queue.
                            bot.Updates.RemoveAll(i => i.update_id < int.Parse(offset ?? "0"));
                            return BotApiServer.Ok(bot.Updates.Take(100).ToList());
                        case "setWebhook":
                            // The URL is only stored and need not be HTTPS; no update is ever
                            // posted to it, unlike Telegram, which pushes updates to the webhook.
                            bot.Webhook = string.IsNullOrEmpty(parameters.GetValueOrDefault("url")) ? null : parameters["url"];
                            return BotApiServer.Ok(true);
                        case "deleteWebhook":
                            bot.Webhook = null;
                            return BotApiServer.Ok(true);
                        // Only numeric chat ids pass, and any number is accepted; Telegram also
                        // takes @channelusername and answers chat not found for a chat it does not
                        // know.
                        case "sendMessage" or "sendDocument" when !long.TryParse(parameters.GetValueOrDefault("chat_id"), out _):
                            return BotApiServer.Error(400, "Bad Request: chat not found");
                        case "sendMessage" when string.IsNullOrEmpty(parameters.GetValueOrDefault("text")):
                            return BotApiServer.Error(400, "Bad Request: message text is empty");
                        // A multipart upload is required here; Telegram also accepts a file_id or
                        // an HTTP URL as a string.
                        case "sendDocument" when !request.HasFormContentType || request.Form.Files["document"] == null:
                            return BotApiServer.Error(400, "Bad Request: there is no document in the request");
                        case "sendMessage" or "sendDocument":
                            if (method == "sendDocument")
                            {
                                parameters["document"] = request.Form.Files["document"].FileName;
                                parameters["document_size"] = request.Form.Files["document"].Length.ToString();
                            }

                            parameters["message_id"] = (++bot.MessageId).ToString();
                            bot.Sent.Add(parameters);
                            return BotApiServer.Ok(new { message_id = bot.MessageId, chat = new { id = long.Parse(parameters["chat_id"]) }, text = parameters.GetValueOrDefault("text") });
                        case "getFile" when !bot.Files.ContainsKey(parameters.GetValueOrDefault("file_id") ?? string.Empty):
                            return BotApiServer.Error(400, "Bad Request: invalid file_id");
                        case "getFile":
                            return BotApiServer.Ok(new { file_id = parameters["file_id"], file_size = bot.Files[parameters["file_id"]].Length, file_path = "photos/" + parameters["file_id"] + ".jpg" });
                        default:
                            return BotApiServer.Error(404, "Not Found");
                    }
                }
            });

            app.MapGet("/file/bot{token}/photos/{fileId}.jpg", (string token, string fileId) =>
            {
                return bots.TryGetValue(token, out var bot) && bot.Files.TryGetValue(fileId, out var file) ? Results.Bytes(file, "image/jpeg") : Results.NotFound();
            });

            app.MapPost("/user/{token}/message", (string token, UserMessage message) =>
            {
                var bot = bots.GetOrAdd(token, i => new BotState());

                lock (bot)
                {
                    object[] photo = null;

                    if (message.photo != null)
                    {
                        var fileId = "photo" + (bot.Files.Count + 1);
                        bot.Files[fileId] = Convert.FromBase64String(message.photo);
                        photo = new object[] { new { file_id = fileId, file_unique_id = fileId, file_size = bot.Files[fileId].Length } };
                    }

                    var from = new { message.id, is_bot = false, message.first_name, message.last_name, message.username, message.language_code };
                    var update = new Update(Interlocked.Increment(ref updateId), new { message_id = ++bot.MessageId, date = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), from, chat = new { message.id, type = "private" }, message.text, message.caption, photo });
                    bot.Updates.Add(update);
                    return BotApiServer.Ok(update);
                }
            });

            app.MapGet("/user/{token}/sent", (string token) =>
            {
                return bots.TryGetValue(token, out var bot) ? Results.Json(bot.Sent) : Results.Json(new object[0]);
            });

            app.MapGet("/user/{token}/webhook", (string token) =>
            {
                return Results.Json(new { url = (bots.TryGetValue(token, out var bot) ? bot.Webhook : null) ?? string.Empty });
            });

            return app;
        }

        /// <summary>
        /// Read parameters
        /// As Telegram takes them: from the query string, a JSON body or a form
        /// </summary>
        private static async Task<Dictionary<string, string>> ReadParameters(HttpRequest request)
        {
            var parameters = request.Query.ToDictionary(i => i.Key, i => i.Value.ToString());

            if (request.HasJsonContentType())
            {
                foreach (var property in (await JsonDocument.ParseAsync(request.Body)).RootElement.EnumerateObject())
                {
                    parameters[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                }
            }
            else if (request.HasFormContentType)
            {
                foreach (var field in await request.ReadFormAsync())
                {
                    parameters[field.Key] = field.Value.ToString();
                }
            }

            return parameters;
        }

        private static IResult Ok(object result)
        {
            return Results.Json(new { ok = true, result });
        }

        private static IResult Error(int code, string description)
        {
            return Results.Json(new { ok = false, error_code = code, description }, statusCode: code);
        }

        private class BotState
        {
            public List<Update> Updates { get; } = new List<Update>();

            public List<Dictionary<string, string>> Sent { get; } = new List<Dictionary<string, string>>();

            public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

            public string Webhook { get; set; }

            public int MessageId { get; set; }
        }

        private record Update(int update_id, object message);

        private record UserMessage(long id, string first_name, string last_name, string username, string language_code, string text, string caption, string photo);
    }
}
