/*
 * Checks the bot and member model against a store of its own. Each test instance opens a new
 * SQLite file through TelegramServer.FreshStore, and Dispose deletes that file. The tests save
 * entities, then reopen the store so that reads come from the file and not from tracked objects.
 * They check registration, access and media rights, display names and status, validation of
 * required fields, the manager profile's rights, channel culture and embedded resources.
 */
using CALRIBEX.LANVARO.Meta.Resources;
using CALRIBEX.LANVARO.Meta.Security.UserProfile;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Communication;
using CALRIBEX.LANVARO.Model.Telegram;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    public sealed class ModelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so every test starts with an empty store of its own.
        /// </summary>
        private readonly string database = TelegramServer.FreshStore();

        internal static Bot NewBot(string name)
        {
            // ApiKey is "1:" plus the name, for example "1:Shop", which is the token form the
            // Telegram tests use to address the server.
            return new Bot { Name = name, PublicName = name + " assistant", ApiKey = "1:" + name, Settings = new BotSettings() };
        }

        public void Dispose()
        {
            File.Delete(this.database);
        }

        private static BotMember NewMember(string telegramId, bool access)
        {
            return new BotMember { Name = "Ann", Channel = new TelegramCommunicationChannel { ID = telegramId }, Settings = new BotMemberSettings { HasAccess = access } };
        }

        [Fact]
        public void MembershipIsSavedAndReadBack()
        {
            var bot = ModelTests.NewBot("Shop");
            var member = ModelTests.NewMember("55", true);
            // A second bot and member are stored first, so the checks below also prove that
            // lookups pick the right row and that member 56 is not registered with Shop.
            EntityHelper.Save(ModelTests.NewBot("Desk"));
            EntityHelper.Save(ModelTests.NewMember("56", true));
            bot.Register(member);
            bot.AllowedMediaSending = new HashSet<BotMember> { member };
            EntityHelper.Save(bot);

            // Reopening disposes the context, so the reads that follow load from the file, which
            // proves that registrations and media rights were persisted.
            EntityStore.Open(this.database);
            bot = Bot.GetByName("Shop");
            member = BotMember.Get("55");
            Assert.Equal("Shop assistant", bot.ToString());
            Assert.Equal("55", member.Channel.ID);
            Assert.True(bot.IsRegistered(member) && bot.HasAccess(member) && bot.CanSendMedia(member));
            Assert.False(bot.IsRegistered(BotMember.Get("56")));
            Assert.Equal(new[] { "Shop" }, from i in member.RegiseredBots select i.Name);

            // No Save comes between UnRegister and the reopen, so the test expects UnRegister to
            // store the change itself.
            bot.UnRegister(member);
            EntityStore.Open(this.database);
            bot = Bot.GetByName("Shop");
            member = BotMember.Get("55");
            Assert.False(bot.IsRegistered(member) || bot.HasAccess(member));
            // Media rights outlive the registration. The member is still in AllowedMediaSending
            // and its own HasAccess setting is true, and by this test that is all CanSendMedia
            // needs. HasAccess also needs the member to be registered.
            Assert.True(bot.CanSendMedia(member));
            Assert.Empty(member.RegiseredBots);
            Assert.Null(Bot.GetByName("Other"));
            Assert.Null(BotMember.Get("57"));
        }

        [Fact]
        public void AccessNeedsRegistrationAndHasAccess()
        {
            var bot = ModelTests.NewBot("Shop");
            var member = ModelTests.NewMember("55", false);
            // The steps below add the conditions one at a time: registration, then the media set,
            // then the member's HasAccess setting.
            Assert.False(bot.IsRegistered(member) || bot.HasAccess(member) || bot.CanSendMedia(member));

            bot.Register(member);
            bot.AllowedMediaSending = new HashSet<BotMember> { member };
            Assert.True(bot.IsRegistered(member));
            Assert.False(bot.HasAccess(member) || bot.CanSendMedia(member));

            member.Settings.HasAccess = true;
            Assert.True(bot.HasAccess(member) && bot.CanSendMedia(member));
            // A member without settings counts as having neither access nor media rights.
            member.Settings = null;
            Assert.False(bot.HasAccess(member) || bot.CanSendMedia(member));
        }

        [Fact]
        public void StatusAndNameOfAMember()
        {
            var member = new BotMember();
            // The display name falls back step by step: "Unknown" with no channel, then the
            // channel ID, then Username, then Name, with Username in parentheses when both are
            // set.
            Assert.Equal("Unknown", member.ToString());
            // With no settings, the status is Disabled.
            Assert.Equal(EntityStatus.StatusSeverity.Disabled, member.GetStatus().Severity);
            member.Channel = new TelegramCommunicationChannel { ID = "55" };
            Assert.Equal("55", member.ToString());
            member.Username = "ann";
            Assert.Equal("ann", member.ToString());
            member.Name = "Ann Lee";
            Assert.Equal("Ann Lee (ann)", member.ToString());
            member.Username = null;
            Assert.Equal("Ann Lee", member.ToString());

            member.Settings = new BotMemberSettings { HasAccess = false };
            Assert.Equal("disabled", member.GetStatus().Text);
            member.Settings.HasAccess = true;
            Assert.Equal(EntityStatus.StatusSeverity.Enabled, member.GetStatus().Severity);
            Assert.Equal("active", member.GetStatus().Text);
        }

        [Fact]
        public void SaveRefusesAnEmptyRequiredField()
        {
            var bot = ModelTests.NewBot("Shop");
            bot.ApiKey = string.Empty;
            // The empty ApiKey makes Save throw before the entity is added, so the lookup right
            // after still finds nothing.
            Assert.Throws<ValidationException>(() => EntityHelper.Save(bot));
            Assert.Null(Bot.GetByName("Shop"));

            // With validation off, the same bot is stored, empty ApiKey and all.
            EntityHelper.Save(bot, false);
            Assert.NotNull(Bot.GetByName("Shop"));
        }

        [Fact]
        public void ManagerCreatesAndUpdatesBotsButNeverTheirNameOrApiKey()
        {
            // The profile allows creating and updating Bot, but not updating its Name. BotMember
            // may be updated (Settings) but not created, and Bot's ApiKey is hidden from reads.
            var manager = new VirtualAssistantManagerProfile();
            Assert.True(manager.CanCreate(typeof(Bot)));
            Assert.False(manager.CanCreate(typeof(BotMember)));
            Assert.True(manager.CanUpdate(typeof(Bot), nameof(Bot.PublicName)));
            Assert.False(manager.CanUpdate(typeof(Bot), nameof(Bot.Name)));
            Assert.True(manager.CanUpdate(typeof(BotMember), nameof(BotMember.Settings)));
            Assert.True(manager.CanRead(typeof(Bot), nameof(Bot.Name)));
            Assert.False(manager.CanRead(typeof(Bot), nameof(Bot.ApiKey)));
        }

        [Fact]
        public void CultureComesFromThePreferredLanguage()
        {
            // With no PreferredLanguage the channel gives no culture at all, not a default one.
            Assert.Null(new TelegramCommunicationChannel().GetCulture());
            Assert.Equal("nl-NL", new TelegramCommunicationChannel { PreferredLanguage = "nl-NL" }.GetCulture().Name);
        }

        [Fact]
        public void ResourcesAreEmbeddedWhereTheirDesignersLook()
        {
            // These reads prove that the resources are embedded under the names their designer
            // classes load. The Start text keeps its {Name} placeholder for the template parser.
            Assert.Equal("API key", TitleTranslation.Bot_ApiKey);
            Assert.StartsWith("Hello {Name},", CALRIBEX.LANVARO.Meta.Resources.Message.Bot.Start);
        }
    }
}
