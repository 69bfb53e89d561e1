namespace CALRIBEX.LANVARO.Model.Telegram
{
    /// <summary>
    /// Operating mode
    /// How a bot receives its updates
    /// </summary>
    public enum OperatingMode
    {
        /// <summary>
        /// Polling
        /// The bot asks Telegram for updates
        /// </summary>
        Polling,

        /// <summary>
        /// Webhook
        /// Telegram sends updates to the web hook
        /// </summary>
        Webhook
    }
}
