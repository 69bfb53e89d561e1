using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Api.Telegram.Client.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Template;
using System.Globalization;
using System.Resources;

namespace CALRIBEX.LANVARO.Model.Communication
{
    /// <summary>
    /// Telegram communication channel
    /// </summary>
    public class TelegramCommunicationChannel : ICommunicationChannel
    {
        /// <summary>
        /// Telegram ID
        /// </summary>
        [PersistedState]
        public virtual string ID { get; set; }

        /// <summary>
        /// Gets culture
        /// Attempts to return culture based on preferred language
        /// </summary>
        public virtual System.Globalization.CultureInfo GetCulture()
        {
            // Null means no preference, and the caller decides the fallback culture.
            if (string.IsNullOrEmpty(this.PreferredLanguage))
            {
                return null;
            }
            else
            {
                // The CultureInfo constructor throws CultureNotFoundException when the stored code
                // is not a known culture name.
                return new System.Globalization.CultureInfo(this.PreferredLanguage);
            }
        }

        /// <summary>
        /// Preferred language
        /// 
        /// The language of preference for the registered user
        /// Language codes conforms to any of the following: http://www.science.co.il/Language/Locale-codes.asp
        /// </summary>
        [PersistedState]
        public virtual string PreferredLanguage { get; set; }


        /// <summary>
        /// Reply to
        /// Respond and mark it as a reply (when chatting)
        /// </summary>
        public virtual void ReplyTo(Bot bot, string messageId, string text)
        {
            // A client is built per call from the given bot's key, so the same channel can be
            // reached through any bot.
            var client = new TelegramClient(bot.ApiKey);
            client.ReplyTo(this.ID, messageId, text);
        }


        /// <summary>
        /// Sends file
        /// </summary>
        public virtual void SendFile(Bot bot, byte[] file, string fileName)
        {
            var client = new TelegramClient(bot.ApiKey);
            client.SendDocument(this.ID, file, fileName);
        }

        /// <summary>
        /// Sends formatted text
        /// </summary>
        public virtual void SendFormattedText(Bot bot, string text)
        {
            var client = new TelegramClient(bot.ApiKey);
            client.SendFormattedText(this.ID, text);
        }

        /// <summary>
        /// Sends fortmatted text
        /// </summary>
        public virtual void SendFormattedText(Bot bot, string format, params object[] values)
        {
            var client = new TelegramClient(bot.ApiKey);
            // Formatting happens here, so literal braces in format must be written as {{ and }},
            // and a placeholder without a value throws FormatException.
            client.SendFormattedText(this.ID, string.Format(format, values));
        }

        /// <summary>
        /// Sends text
        /// </summary>
        public virtual void SendText(Bot bot, string text)
        {
            var client = new TelegramClient(bot.ApiKey);
            client.SendText(this.ID, text);
        }

        /// <summary>
        /// Sends text
        /// </summary>
        public virtual void SendText(Bot bot, string format, params object[] values)
        {
            var client = new TelegramClient(bot.ApiKey);
            client.SendText(this.ID, string.Format(format, values));
        }

        /// <summary>
        /// Mark text as HTML and send as a template with data container
        /// 
        /// This will trigger the parse logic 
        /// </summary>
        public virtual void SendFormattedTemplate(Bot bot, System.Globalization.CultureInfo culture, System.Resources.ResourceManager resourceManager, string key, object instance)
        {
            // ResourceManager returns null for a missing key, and nothing is sent then; a null
            // culture means the current UI culture.
            var text = resourceManager.GetString(key, culture);

            if (!string.IsNullOrEmpty(text))
            {
                this.SendFormattedTemplate(bot, text, instance);
            }
        }

        /// <summary>
        /// Mark text as HTML and send as a template with data container
        /// 
        /// This will trigger the parse logic 
        /// </summary>
        public virtual void SendFormattedTemplate(Bot bot, string text, object instance)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // The text is parsed with no extra tags, and empty text skips both parsing and
                // sending.
                text = TemplateParser.Parse(text, instance, new TemplateTag[0]);

                var client = new TelegramClient(bot.ApiKey);
                client.SendFormattedText(this.ID, text);
            }
        }

        /// <summary>
        /// Send as a template with data container
        /// 
        /// This will trigger the parse logic 
        /// </summary>
        public virtual void SendTemplate(Bot bot, System.Globalization.CultureInfo culture, System.Resources.ResourceManager resourceManager, string key, object instance)
        {
            var text = resourceManager.GetString(key, culture);

            if (!string.IsNullOrEmpty(text))
            {
                this.SendTemplate(bot, text, instance);
            }
        }

        /// <summary>
        /// Send as a template with data container
        /// 
        /// This will trigger the parse logic 
        /// </summary>
        public virtual void SendTemplate(Bot bot, string text, object instance)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // Parsing is the same as in the formatted variant, but the result goes through
                // SendText instead of SendFormattedText.
                text = TemplateParser.Parse(text, instance, new TemplateTag[0]);

                var client = new TelegramClient(bot.ApiKey);
                client.SendText(this.ID, text);
            }
        }



        /// <summary>
        /// Send embedded template
        /// 
        /// Use the specified embedded resource and execute using parsing engine
        /// </summary>
        public virtual void SendEmbeddedTemplate(Bot bot, string path, object instance)
        {
            // The resource text is always sent as formatted text, and a null or empty result sends
            // nothing.
            var text = Application.Current.GetEmbeddedResourceText(path);

            if (!string.IsNullOrEmpty(text))
            {
                text = TemplateParser.Parse(text, instance, new TemplateTag[0]);

                var client = new TelegramClient(bot.ApiKey);
                client.SendFormattedText(this.ID, text);
            }
        }
    }
}
