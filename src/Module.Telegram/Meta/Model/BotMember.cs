using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Api.Telegram.Client.Exceptions;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.Communication;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using System;
using System.Linq;

namespace CALRIBEX.LANVARO.Model.Telegram
{
    /// <summary>
    /// Telegram bot member entity
    /// 
    /// Definition of an Telegram bot member
    /// </summary>
    [PersistedEntity(Name = "Telegram_BotMember")]
    [ModuleItem("Virtual assistents", "Members")]
    public class BotMember : Entity, IStatusContainer, ITelegramChannel
    {
        /// <summary>
        /// Settings
        /// </summary>
        [InsertPath, PersistedState]
        public virtual BotMemberSettings Settings { get; set; }


        /// <summary>
        /// Holds the Telegram ID that Get looks members up by and that ToString falls back to.
        /// </summary>
        [PersistedState, InsertPath]
        public virtual TelegramCommunicationChannel Channel { get; set; }


        /// <summary>
        /// Telegram bots for which this member is registered
        /// </summary>
        public virtual IQueryable<Bot> RegiseredBots { get { return (from i in EntityStore.Query<Bot>() where i.Members.Contains(this) select i); } }

        /// <summary>
        /// Gets member by telegram ID
        /// </summary>
        public static BotMember Get(string id)
        {
            // Returns null when no member has this ID and throws when several share it.
            return (from i in EntityStore.Query<BotMember>() where i.Channel.ID == id select i).SingleOrDefault();
        }

        /// <summary>
        /// Username
        /// 
        /// The username as used in telegram
        /// </summary>
        [PersistedState]
        public virtual string Username
        {
            set;
            get;
        }

        /// <summary>
        /// Name
        /// 
        /// The actual member name
        /// </summary>
        [PersistedState]
        public virtual string Name
        {
            set;
            get;
        }

        /// <summary>
        /// Gets the member status
        /// </summary>
        public virtual CALRIBEX.LANVARO.Model.EntityStatus GetStatus()
        {
            // Missing settings count as disabled, so access has to be granted explicitly.
            if ((this.Settings == null) || !this.Settings.HasAccess)
            {
                return new CALRIBEX.LANVARO.Model.EntityStatus(EntityStatus.StatusSeverity.Disabled, "disabled");
            }
            else
            {
                return new CALRIBEX.LANVARO.Model.EntityStatus(EntityStatus.StatusSeverity.Enabled, "active");
            }
        }

        public override string ToString()
        {
            // Falls back from "Name (Username)" to Name, then Username, then the channel ID, then
            // "Unknown"; e.g. Name "A" and Username "b" give "A (b)".
            if (!string.IsNullOrEmpty(this.Name) && (!string.IsNullOrEmpty(this.Username)))
            {
                return string.Format("{0} ({1})", this.Name, this.Username);
            }
            else if (!string.IsNullOrEmpty(this.Name))
            {
                return Name;
            }
            else if (!string.IsNullOrEmpty(this.Username))
            {
                return this.Username;
            }
            else if (this.Channel != null)
            {
                return this.Channel.ID;
            }
            else
            {
                return "Unknown";
            }
        }
    }

    /// <summary>
    /// HasAccess is false until it is set, and GetStatus and Bot.HasAccess both treat that as no
    /// access.
    /// </summary>
    public class BotMemberSettings
    {
        /// <summary>
        /// True whether this member has access to the bot's API
        /// </summary>
        [PersistedState]
        public virtual bool HasAccess { get; set; }
    }
}
