namespace CALRIBEX.LANVARO.Model.Telegram
{
    /// <summary>
    /// Telegram channel
    /// Reached through a Telegram communication channel
    /// </summary>
    public interface ITelegramChannel
    {
        CALRIBEX.LANVARO.Model.Communication.TelegramCommunicationChannel Channel { get; }
    }
}
