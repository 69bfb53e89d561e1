using CALRIBEX.LANVARO.Template;
using System.Globalization;
using System.Resources;

namespace CALRIBEX.LANVARO.Model.Communication
{
    /// <summary>
    /// Message object
    /// 
    /// In order to attempt command processing on a message, the following must be true:
    /// * Bot attempting to process
    /// * Sender
    /// 
    /// Message can either be resolved as a command or text. Appearantly, if no command is recognized then we will
    /// assume that the message is text based.
    /// 
    /// So the only options are Command or Text - unless an image has been sent, in which case the method should trigger the image protocol, regardless
    /// of parse outcome.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Message ID
        /// 
        /// Unique message identification, used to reply
        /// </summary>
        public string ID { set; get; }

        /// <summary>
        /// Message type
        /// Type of incoming message, simple text or commands
        /// </summary>
        public MessageType Type
        {
            get
            {
                // An attachment makes the message a Photo whatever Command holds, so media is
                // handled regardless of command parsing.
                if (this.Attachment != null)
                {
                    return MessageType.Photo;
                }
                // Any non-empty Command makes the message a command; otherwise it is text, even
                // when Text is empty.
                if (!string.IsNullOrEmpty(this.Command))
                {
                    return MessageType.Command;
                }
                else
                {
                    return MessageType.Text;
                }
            }
        }

        /// <summary>
        /// Bot on which the message was received
        /// </summary>
        public string Bot { set; get; }

        /// <summary>
        /// Language
        /// 
        /// The language that the message has specified
        /// </summary>
        public System.Globalization.CultureInfo Language { get; set; }

        /// <summary>
        /// ChannelID
        /// </summary>
        public string Sender { set; get; }

        /// <summary>
        /// Display name of the incoming message
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// Command
        /// 
        /// Either text, command or nothing (media)
        /// </summary>
        public string Command { set; get; }

        /// <summary>
        /// Message text
        /// 
        /// Text, if any sent
        /// </summary>
        public string Text { set; get; }

        /// <summary>
        /// Attachment
        /// Only images are supported
        /// </summary>
        public byte[] Attachment { set; get; }
    }
}
