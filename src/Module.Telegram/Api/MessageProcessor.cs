/*
 * Builds the platform's Message from a Telegram update, finds the sender as a BotMember by chat id
 * or creates one without access, and answers with templates from the bot resources in the member's
 * channel culture.
 */
using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Communication;
using CALRIBEX.LANVARO.Model.Telegram;
using System.Globalization;
using System.Linq;
using Resources = CALRIBEX.LANVARO.Meta.Resources.Message;

namespace CALRIBEX.LANVARO.Api.Telegram
{
    /// <summary>
    /// Message processor
    /// Turns a Telegram update into a message and answers it on behalf of the bot
    /// </summary>
    public class MessageProcessor
    {
        /// <summary>
        /// Process
        /// /start registers the sender; anything else goes on only for a member with access, a photo only for one who may send media
        /// </summary>
        public virtual void Process(Bot bot, Client.Model.Update update)
        {
            if (update.message == null)
            {
                return;
            }

            var message = this.ToMessage(bot, update.message);
            var member = BotMember.Get(message.Sender) ?? this.CreateMember(message, update.message.from);
            var culture = member.Channel.GetCulture();

            if (message.Type == MessageType.Command)
            {
                // A command skips the access check: the sender is registered with the bot and gets
                // the Start template.
                bot.Register(member);
                member.Channel.SendTemplate(bot, culture, Resources.Bot.ResourceManager, "Start", member);
            }
            else if (bot.HasAccess(member) && message.Type == MessageType.Photo && bot.CanSendMedia(member) && string.IsNullOrEmpty(message.Text))
            {
                // Reached only for a member with access and media rights whose photo has neither
                // text nor caption; other messages get no reply from this method.
                member.Channel.SendTemplate(bot, culture, Resources.Bot.ResourceManager, "ImageHasNoCaption", member);
            }
        }

        private Message ToMessage(Bot bot, Client.Model.Message message)
        {
            // Telegram sends one photo in several sizes and the largest file_size wins, e.g. 1200,
            // 5400 and 20100 bytes pick 20100. With no photo the empty array gives null, and
            // nothing is downloaded.
            var largest = (from i in message.photo ?? new Client.Model.PhotoSize[0] orderby i.file_size descending select i).FirstOrDefault();

            // Name is trimmed, so a missing last name gives "Ann", not "Ann ". Text falls back to
            // the caption, and the photo is downloaded here, before Process checks any access.
            return new Message
            {
                ID = message.message_id.ToString(),
                Bot = bot.Name,
                Sender = message.chat.id.ToString(),
                Name = string.Format("{0} {1}", message.from?.first_name, message.from?.last_name).Trim(),
                Language = string.IsNullOrEmpty(message.from?.language_code) ? null : new CultureInfo(message.from.language_code),
                Command = message.text == "/start" ? message.text : null,
                Text = message.text ?? message.caption,
                Attachment = largest == null ? null : new TelegramClient(bot.ApiKey).DownloadFile(largest.file_id)
            };
        }

        private BotMember CreateMember(Message message, Client.Model.User user)
        {
            var member = new BotMember
            {
                Channel = new TelegramCommunicationChannel { ID = message.Sender, PreferredLanguage = message.Language?.Name },
                Username = user?.username,
                Name = message.Name,
                Settings = new BotMemberSettings { HasAccess = false }
            };

            // Saved at once so that the next update from this chat finds it through BotMember.Get.
            EntityHelper.Save(member);
            return member;
        }
    }
}
