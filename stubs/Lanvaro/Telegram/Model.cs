// Stand-in for the CALRIBEX.LANVARO platform (written from the back end's calls, not the maker's code):
// the Telegram Bot API's objects, named as Telegram names them, and the client's error.
namespace CALRIBEX.LANVARO.Api.Telegram.Client.Model
{
    public class Update
    {
        public int update_id { get; set; }

        public Message message { get; set; }
    }

    public class Message
    {
        public int message_id { get; set; }

        public User from { get; set; }

        public Chat chat { get; set; }

        public string text { get; set; }

        public string caption { get; set; }

        public PhotoSize[] photo { get; set; }
    }

    public class User
    {
        public long id { get; set; }

        public string first_name { get; set; }

        public string last_name { get; set; }

        public string username { get; set; }

        public string language_code { get; set; }
    }

    public class Chat
    {
        public long id { get; set; }
    }

    public class PhotoSize
    {
        public string file_id { get; set; }

        public int file_size { get; set; }
    }

    public class File
    {
        public string file_id { get; set; }

        public string file_path { get; set; }
    }
}

namespace CALRIBEX.LANVARO.Api.Telegram.Client.Exceptions
{
    /// <summary>
    /// Telegram exception
    /// Telegram answered a call with ok false
    /// </summary>
    public class TelegramException : System.Exception
    {
        public TelegramException(int errorCode, string description) : base(string.Format("Telegram: {0} {1}", errorCode, description))
        {
            this.ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
