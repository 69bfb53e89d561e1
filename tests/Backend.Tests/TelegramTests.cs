/*
 * Runs the Telegram side end to end against the in-process Bot API server. Messages are written as
 * a user, TelegramMessagePoller handles them, and the tests read back what the store holds and
 * what the bot sent. Each test gets its own server and store, with the Shop bot saved before the
 * test starts. The tests cover switching between webhook and polling, registration on /start, who
 * gets answers to photos, and how each channel method's call reaches Telegram.
 */
using CALRIBEX.LANVARO.Meta.Workflow;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Communication;
using CALRIBEX.LANVARO.Model.Telegram;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using Messages = CALRIBEX.LANVARO.Meta.Resources.Message.Bot;

namespace Backend.Tests
{
    public sealed class TelegramTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in order, so the server opens the fresh store and sets the API
        /// address before the bot is made. The constructor then saves the bot into that store.
        /// </summary>
        private readonly TelegramServer telegram = new TelegramServer();

        private readonly Bot bot = ModelTests.NewBot("Shop");

        public TelegramTests()
        {
            EntityHelper.Save(this.bot);
        }

        public void Dispose()
        {
            this.telegram.Dispose();
        }

        [Fact]
        public void OperatingModeSwitchesBetweenWebhookAndPolling()
        {
            // Webhook mode registers the URL with Telegram and stores the mode. The poller then
            // skips the bot, so LastPollDateTime stays null.
            this.bot.SetOperatingMode(OperatingMode.Webhook, "https://example.org/hook");
            Assert.Equal("https://example.org/hook", this.telegram.Webhook("1:Shop"));
            EntityStore.Open(this.telegram.Database);
            Assert.Equal(OperatingMode.Webhook, Bot.GetByName("Shop").Settings.Mode);
            new TelegramMessagePoller().Apply();
            Assert.Null(Bot.GetByName("Shop").Settings.LastPollDateTime);

            // Back in polling mode, the webhook is removed, which the server reports as an empty
            // URL, and the next poll stamps LastPollDateTime.
            Bot.GetByName("Shop").SetOperatingMode(OperatingMode.Polling, null);
            Assert.Equal(string.Empty, this.telegram.Webhook("1:Shop"));
            new TelegramMessagePoller().Apply();
            Assert.NotNull(Bot.GetByName("Shop").Settings.LastPollDateTime);
        }

        [Fact]
        public void StartRegistersANewUserAndIsAnswered()
        {
            // The message's from fields become the member: the names and username give the display
            // name, and language_code gives the preferred language.
            this.telegram.Write("1:Shop", new { id = 55, first_name = "Ann", last_name = "Lee", username = "ann", language_code = "nl", text = "/start" });
            new TelegramMessagePoller().Apply();

            EntityStore.Open(this.telegram.Database);
            var member = BotMember.Get("55");
            Assert.Equal("Ann Lee (ann)", member.ToString());
            Assert.Equal("nl", member.Channel.PreferredLanguage);
            // A new member starts without access but is still registered with the bot.
            Assert.Equal("disabled", member.GetStatus().Text);
            Assert.True(Bot.GetByName("Shop").IsRegistered(member));
            // Offset is 1 after the single update, so the next getUpdates asks only for later
            // ones.
            Assert.Equal(1, Bot.GetByName("Shop").Settings.Offset);
            Assert.NotNull(Bot.GetByName("Shop").Settings.LastPollDateTime);
            var answer = Assert.Single(this.telegram.Sent("1:Shop"));
            Assert.Equal("55", answer["chat_id"]);
            // The Start reply fills {Name} with the member's Name, "Ann Lee", and not with the
            // display name that includes the username.
            Assert.Equal(Messages.Start.Replace("{Name}", "Ann Lee"), answer["text"]);

            // A second poll sends nothing new, so the update already handled is not handled again.
            new TelegramMessagePoller().Apply();
            Assert.Single(this.telegram.Sent("1:Shop"));
        }

        [Fact]
        public void OnlyMembersWithAccessGetOnAndOnlyThoseWithMediaRightsAreAskedForACaption()
        {
            var photo = Convert.ToBase64String(new byte[] { 1, 2, 3 });
            this.telegram.Write("1:Shop", new { id = 55, first_name = "Ann", text = "/start" });
            // The photo comes from a member without access and gets no answer; only the /start
            // reply is sent.
            this.telegram.Write("1:Shop", new { id = 55, first_name = "Ann", photo });
            new TelegramMessagePoller().Apply();
            Assert.Single(this.telegram.Sent("1:Shop"));

            var member = BotMember.Get("55");
            member.Settings.HasAccess = true;
            EntityHelper.Save(member);
            // With access but no media rights, the photo is still not answered. The sent list
            // holds every message for the token so far, so it stays at one.
            this.telegram.Write("1:Shop", new { id = 55, first_name = "Ann", photo });
            new TelegramMessagePoller().Apply();
            Assert.Single(this.telegram.Sent("1:Shop"));

            this.bot.AllowedMediaSending = new HashSet<BotMember> { member };
            EntityHelper.Save(this.bot);
            // With media rights, the captioned photo and the text get no reply, and the photo
            // without a caption gets ImageHasNoCaption, the only new message.
            this.telegram.Write("1:Shop", new { id = 55, first_name = "Ann", photo, caption = "receipt" });
            this.telegram.Write("1:Shop", new { id = 55, first_name = "Ann", text = "hello" });
            this.telegram.Write("1:Shop", new { id = 55, first_name = "Ann", photo });
            new TelegramMessagePoller().Apply();
            var sent = this.telegram.Sent("1:Shop");
            Assert.Equal(2, sent.Length);
            Assert.Equal(Messages.ImageHasNoCaption, sent[1]["text"]);
        }

        [Fact]
        public void ChannelSendsAsTelegramReceivesIt()
        {
            // The member is never saved. Each channel method is given the bot and calls Telegram
            // with its key, which is why every message lands under "1:Shop".
            var member = new BotMember { Name = "Ann", Channel = new TelegramCommunicationChannel { ID = "55" } };
            member.Channel.SendText(this.bot, "plain {0}", 1);
            member.Channel.SendFormattedText(this.bot, "<b>{0}</b>", "bold");
            member.Channel.ReplyTo(this.bot, "7", "reply");
            member.Channel.SendFile(this.bot, new byte[] { 1, 2, 3 }, "list.txt");
            // Placeholders are filled from the member's properties, including the nested
            // {Channel.ID}.
            member.Channel.SendTemplate(this.bot, "Hi {Name} on {Channel.ID}", member);
            // The text is taken from the resource manager by the key Start; the expected value is
            // Messages.Start filled with "Ann" and sent as HTML.
            member.Channel.SendFormattedTemplate(this.bot, new CultureInfo("nl"), Messages.ResourceManager, "Start", member);
            // The embedded Welcome.html is filled the same way and keeps its trailing newline.
            member.Channel.SendEmbeddedTemplate(this.bot, "Templates/Welcome.html", member);

            var sent = this.telegram.Sent("1:Shop");
            Assert.All(sent, i => Assert.Equal("55", i["chat_id"]));
            // The document has no text, hence the null in its place.
            Assert.Equal(new[] { "plain 1", "<b>bold</b>", "reply", null, "Hi Ann on 55", Messages.Start.Replace("{Name}", "Ann"), "<b>Welcome Ann</b>, your id is 55\n" }, from i in sent select i.GetValueOrDefault("text"));
            // Only the formatted calls set parse_mode to HTML; plain text, the reply, the document
            // and the plain template set none.
            Assert.Equal(new[] { null, "HTML", null, null, null, "HTML", "HTML" }, from i in sent select i.GetValueOrDefault("parse_mode"));
            Assert.Equal("7", sent[2]["reply_to_message_id"]);
            // The server reports the uploaded file's name and its size of 3 bytes.
            Assert.Equal(("list.txt", "3"), (sent[3]["document"], sent[3]["document_size"]));
        }
    }
}
