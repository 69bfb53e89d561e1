// Stand-in for the CALRIBEX.LANVARO platform (written from the back end's calls, not the maker's code):
// a client of the Telegram Bot API over HTTP, at the address of the setting TELEGRAM_API_URL (default https://api.telegram.org).
using CALRIBEX.LANVARO.Api.Telegram.Client.Exceptions;
using CALRIBEX.LANVARO.Api.Telegram.Client.Model;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace CALRIBEX.LANVARO.Api.Telegram.Client
{
    /// <summary>
    /// Telegram client
    /// Calls the Bot API as the bot of the given API key
    /// </summary>
    public class TelegramClient
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly string address;

        private readonly string apiKey;

        public TelegramClient(string apiKey)
        {
            this.address = (Environment.GetEnvironmentVariable("TELEGRAM_API_URL") ?? "https://api.telegram.org").TrimEnd('/');
            this.apiKey = apiKey;
        }

        public virtual Update[] GetUpdates(int offset)
        {
            return this.Call<Update[]>("getUpdates", JsonContent.Create(new { offset }));
        }

        public virtual void AddWebhook(string url)
        {
            this.Call<bool>("setWebhook", JsonContent.Create(new { url }));
        }

        public virtual void RemoveWebhook()
        {
            this.Call<bool>("deleteWebhook", JsonContent.Create(new { }));
        }

        public virtual void SendText(string chatId, string text)
        {
            this.Call<Message>("sendMessage", JsonContent.Create(new { chat_id = chatId, text }));
        }

        public virtual void SendFormattedText(string chatId, string text)
        {
            this.Call<Message>("sendMessage", JsonContent.Create(new { chat_id = chatId, text, parse_mode = "HTML" }));
        }

        public virtual void ReplyTo(string chatId, string messageId, string text)
        {
            this.Call<Message>("sendMessage", JsonContent.Create(new { chat_id = chatId, text, reply_to_message_id = int.Parse(messageId) }));
        }

        public virtual void SendDocument(string chatId, byte[] file, string fileName)
        {
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(chatId), "chat_id");
            content.Add(new ByteArrayContent(file), "document", fileName);
            this.Call<Message>("sendDocument", content);
        }

        /// <summary>
        /// Download file
        /// Asks Telegram where the file is (getFile), then fetches its bytes
        /// </summary>
        public virtual byte[] DownloadFile(string fileId)
        {
            var file = this.Call<File>("getFile", JsonContent.Create(new { file_id = fileId }));
            var request = new HttpRequestMessage(HttpMethod.Get, string.Format("{0}/file/bot{1}/{2}", this.address, this.apiKey, file.file_path));

            using (var response = Http.Send(request).EnsureSuccessStatusCode())
            {
                return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            }
        }

        private T Call<T>(string method, HttpContent content)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, string.Format("{0}/bot{1}/{2}", this.address, this.apiKey, method)) { Content = content };

            using (var response = Http.Send(request))
            {
                var answer = JsonSerializer.Deserialize<Answer<T>>(response.Content.ReadAsStream());

                if (!answer.ok)
                {
                    throw new TelegramException(answer.error_code, answer.description);
                }

                return answer.result;
            }
        }

        private class Answer<T>
        {
            public bool ok { get; set; }

            public T result { get; set; }

            public int error_code { get; set; }

            public string description { get; set; }
        }
    }
}
