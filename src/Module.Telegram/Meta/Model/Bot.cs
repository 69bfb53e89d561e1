using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Model.Attribute;
using System.Linq;

namespace CALRIBEX.LANVARO.Model.Telegram
{
    /// <summary>
    /// Bot settings entity
    /// Definition of bot settings
    /// </summary>
    public class BotSettings
    {
        /// <summary>
        /// Operating mode
        /// </summary>
        [Availability(Availability.Hidden), PersistedState]
        public virtual OperatingMode Mode { get; set; }

        /// <summary>
        /// Offset
        /// When polling is used then the offset marks the last known update
        /// </summary>
        [Availability(Availability.Hidden), PersistedState, ConditionalAvailability("Mode", ConditionalAvailabilityMode.Equal, OperatingMode.Polling)]
        public virtual int Offset { get; set; }

        /// <summary>
        /// Last poll date
        /// When was the bot known to have polled for messages
        /// </summary>
        [Availability(Availability.Hidden), PersistedState, ConditionalAvailability("Mode", ConditionalAvailabilityMode.Equal, OperatingMode.Polling), PropertyContext("datetime")]
        public virtual System.DateTime? LastPollDateTime { get; set; }

        /// <summary>
        /// Web hook
        /// Path used when the bot is operated in web hook mode
        /// </summary>
        [Availability(Availability.Hidden), PersistedState, ConditionalAvailability("Mode", ConditionalAvailabilityMode.Equal, OperatingMode.Webhook)]
        public virtual string Webhook { get; set; }
    }

    /// <summary>
    /// Telegram bot entity
    /// 
    /// Definition of an telegram bot
    /// </summary>
    [PersistedEntity(Name = "Telegram_Bot")]
    [ModuleItem("Virtual assistents")]
    public class Bot : Entity
    {
        /// <summary>
        /// Settings
        /// 
        /// Management settings for this telegram bot
        /// </summary>
        [InsertPath, PersistedState]
        public virtual BotSettings Settings { get; set; }

        /// <summary>
        /// API key
        /// 
        /// Security key needed to communicate with Telegram
        /// </summary>
        [Required, PersistedState]
        public virtual string ApiKey { get; set; }

        /// <summary>
        /// Name
        /// 
        /// Nickname for internal use
        /// </summary>
        [Required, Searchable, DefaultOutput, PersistedState]
        public virtual string Name { get; set; }

        /// <summary>
        /// Public name
        /// 
        /// Display name that the bot presents itself as
        /// </summary>
        [Required, Searchable, DefaultOutput, PersistedState]
        public virtual string PublicName { get; set; }

        /// <summary>
        /// Allowed members
        /// 
        /// Members allowed to contact the bot
        /// </summary>
        [InsertPath, PersistedState]
        [PropertyContext("quick-select")]
        public virtual System.Collections.Generic.ISet<BotMember> Members { get; set; }


        /// <summary>
        /// Members allowed to send media
        /// 
        /// Members who are allowed to upload images or documents
        /// </summary>
        [InsertPath, PersistedState]
        [PropertyContext("quick-select")]
        public virtual System.Collections.Generic.ISet<BotMember> AllowedMediaSending { get; set; }


        /// <summary>
        /// Set operating mode
        /// 
        /// Define when updates are polled or by which web hook events are received
        /// </summary>
        [ModelMethod(GroupName = "Telegram")]
        public virtual void SetOperatingMode(OperatingMode mode, [ConditionalAvailability("mode", ConditionalAvailabilityMode.Equal, OperatingMode.Webhook)] string url)
        {
            // The client is built from the stored API key, so the key must be set before the mode
            // can be changed.
            var client = new TelegramClient(this.ApiKey);
            // The new mode is set before the remote call, but the save below runs only if that
            // call returns without throwing.
            this.Settings.Mode = mode;

            // Modes other than Polling and Webhook make no remote call but are still saved.
            switch (mode)
            {
                case OperatingMode.Polling:
                    // Telegram delivers updates either by webhook or by polling, so the webhook is
                    // removed when switching to polling.
                    client.RemoveWebhook();
                    break;
                case OperatingMode.Webhook:
                    // url is only used here; the parameter is marked available only when mode is
                    // Webhook.
                    client.AddWebhook(url);
                    break;
            }

            CALRIBEX.LANVARO.Model.EntityHelper.Save(this);
        }

        /// <summary>
        /// Get by name
        /// </summary>
        public static Bot GetByName(string name)
        {
            // SingleOrDefault returns null when no bot has this name and throws when several do,
            // so bot names are expected to be unique.
            return (from i in EntityStore.Query<Bot>() where i.Name == name select i).SingleOrDefault();
        }

        /// <summary>
        /// Checks if the given member is registered to this bot
        /// </summary>
        public virtual bool IsRegistered(BotMember member)
        {
            // A bot whose member set was never created is treated as having no members.
            if (this.Members == null)
            {
                return false;
            }

            return this.Members.Contains(member);
        }

        /// <summary>
        /// Checks if the given member has access to send and receive messages to/from this bot
        /// </summary>
        public virtual bool HasAccess(BotMember member)
        {
            // Access needs both membership in Members and the member's own HasAccess flag; a
            // member without settings is denied.
            return ((this.Members != null) && (this.Members.Contains(member)) && (member != null) && (member.Settings != null) && (member.Settings.HasAccess));
        }

        /// <summary>
        /// Checks if the given member can send an image or document to this
        /// </summary>
        public virtual bool CanSendMedia(BotMember member)
        {
            // Media rights come from AllowedMediaSending alone, not from Members, and the member
            // must still have HasAccess set.
            return ((this.AllowedMediaSending != null) && (this.AllowedMediaSending.Contains(member)) && (member != null) && (member.Settings != null) && (member.Settings.HasAccess));
        }

        /// <summary>
        /// Register member to this bot
        /// </summary>
        public virtual void Register(BotMember member)
        {
            if (this.Members == null)
            {
                // The set is created on first use so that registering works on a bot loaded
                // without a member set.
                this.Members = new System.Collections.Generic.HashSet<BotMember>();
            }

            // The bot is saved only when the member is new, so registering the same member again
            // writes nothing.
            if (!this.Members.Contains(member))
            {
                this.Members.Add(member);
                EntityHelper.Save(this);
            }
        }

        /// <summary>
        /// UnRegister member to this bot
        /// </summary>
        public virtual void UnRegister(BotMember member)
        {
            // The bot is saved even when the member was not in the set.
            if (this.Members != null)
            {
                this.Members.Remove(member);
                EntityHelper.Save(this);
            }
        }

        public override string ToString()
        {
            return this.PublicName;
        }
    }
}
