namespace CALRIBEX.LANVARO.Model.Communication
{
    /// <summary>
    /// Message type
    /// Type of incoming message
    /// </summary>
    public enum MessageType
    {
        Text,
        Command,
        Photo
    }
}
