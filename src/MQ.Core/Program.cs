/*
 * Runs the program's command line: it opens the entity store at the path in MQ_DATABASE, or mq.db,
 * and dispatches on the first argument. run polls the Telegram bots without end, while bot, mode,
 * grant and members create a bot, switch its operating mode, give a member access and optionally
 * media, and list the members. Before acting, each of those four asks a
 * VirtualAssistantManagerProfile whether it may create, update or read what it touches, through
 * Require, which throws. Main turns any exception from its try block into "refused:" and exit code
 * 2; 0 means done and 1 means no command matched.
 */
using CALRIBEX.LANVARO.Meta.Security.UserProfile;
using CALRIBEX.LANVARO.Meta.Workflow;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Telegram;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CALRIBEX.LANVARO
{
    /// <summary>
    /// Start
    /// Stands in for the platform's scheduler and admin screens: polls the bots, and does the virtual assistant manager's part
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: run | bot NAME PUBLICNAME APIKEY | mode NAME Polling|Webhook [URL] | grant BOTNAME TELEGRAMID [media] | members";

        public static int Main(string[] args)
        {
            var database = Environment.GetEnvironmentVariable("MQ_DATABASE") ?? "mq.db";
            // Opened before the try, so a failure here is not reported as a refusal with code 2.
            EntityStore.Open(database);
            var manager = new VirtualAssistantManagerProfile();

            try
            {
                // Each case also checks the argument count, so a known command with the wrong
                // count falls to the usage text: "bot x y" has three arguments and returns 1.
                switch (args.FirstOrDefault())
                {
                    case "run" when args.Length == 1:
                        Program.Run(database);
                        return 0;
                    case "bot" when args.Length == 4:
                        Program.Require(manager.CanCreate(typeof(Bot)), "the manager may not create bots");
                        // Names must be unique; the check runs before the save, and a clash is a
                        // refusal.
                        Program.Require(Bot.GetByName(args[1]) == null, "a bot named " + args[1] + " exists");
                        EntityHelper.Save(new Bot { Name = args[1], PublicName = args[2], ApiKey = args[3], Settings = new BotSettings { Mode = OperatingMode.Polling } });
                        Console.WriteLine("bot {0} created, polling", args[1]);
                        return 0;
                    case "mode" when args.Length == 3 || args.Length == 4:
                        Program.Require(manager.CanUpdate(typeof(Bot), nameof(Bot.Settings)), "the manager may not change a bot's settings");
                        // Enum.IsDefined with a string matches member names exactly and
                        // case-sensitively, so "polling" or "0" is refused before Enum.Parse runs.
                        Program.Require(Enum.IsDefined(typeof(OperatingMode), args[2]), "unknown mode " + args[2]);
                        // With three arguments ElementAtOrDefault(3) gives null, so no URL is
                        // passed; a fourth argument is passed as the URL.
                        Program.FindBot(args[1]).SetOperatingMode(Enum.Parse<OperatingMode>(args[2]), args.ElementAtOrDefault(3));
                        Console.WriteLine("bot {0} in {1} mode", args[1], args[2]);
                        return 0;
                    // A fourth argument is accepted only when it is the word media; anything else
                    // there falls to the usage text.
                    case "grant" when args.Length == 3 || (args.Length == 4 && args[3] == "media"):
                        Program.Require(manager.CanUpdate(typeof(Bot), nameof(Bot.Members)) && manager.CanUpdate(typeof(BotMember), nameof(BotMember.Settings)), "the manager may not give access");
                        Program.Require(args.Length == 3 || manager.CanUpdate(typeof(Bot), nameof(Bot.AllowedMediaSending)), "the manager may not allow media");
                        Program.Grant(Program.FindBot(args[1]), args[2], args.Length == 4);
                        return 0;
                    case "members" when args.Length == 1:
                        Program.Require(manager.CanRead(typeof(BotMember), nameof(BotMember.Settings)) && manager.CanRead(typeof(Bot), nameof(Bot.Name)), "the manager may not see members");

                        foreach (var member in EntityStore.Query<BotMember>().ToList())
                        {
                            // One tab-separated line per member: its string form, its status text
                            // and the names of its registered bots joined by commas.
                            Console.WriteLine("{0}\t{1}\t{2}", member, member.GetStatus().Text, string.Join(", ", from i in member.RegiseredBots select i.Name));
                        }

                        return 0;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 1;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("refused: " + e.Message);
                return 2;
            }
        }

        /// <summary>
        /// Run
        /// Applies the message poller every few seconds until stopped, each time on a freshly opened store so that it sees what the manager saved
        /// </summary>
        private static void Run(string database)
        {
            Console.WriteLine("polling the bots every 3 seconds; stop with Ctrl+C");

            while (true)
            {
                try
                {
                    EntityStore.Open(database);
                    new TelegramMessagePoller().Apply();
                }
                catch (Exception e)
                {
                    // A failed pass is only logged; the loop goes on and tries again after the
                    // pause.
                    Console.Error.WriteLine("poll failed: " + e.Message);
                }

                // The pause follows every pass, failed or not, so passes start about three seconds
                // plus the poll time apart.
                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// Grant
        /// Registers the member with the bot and gives it access, and with media lets it send media
        /// </summary>
        private static void Grant(Bot bot, string telegramId, bool media)
        {
            // MessageProcessor.CreateMember saves members under the chat id, the key looked up
            // here, so the Telegram id given must be that chat id.
            var member = BotMember.Get(telegramId);
            Program.Require(member != null, "no member with Telegram id " + telegramId);

            bot.Register(member);
            // The member is saved with access on; the bot is saved here only when media is added.
            member.Settings.HasAccess = true;
            EntityHelper.Save(member);

            if (media)
            {
                // The media set may be null on a bot that never had one, so it is created before
                // the first add.
                if (bot.AllowedMediaSending == null)
                {
                    bot.AllowedMediaSending = new HashSet<BotMember>();
                }

                bot.AllowedMediaSending.Add(member);
                EntityHelper.Save(bot);
            }

            Console.WriteLine("{0} has access to {1}{2}", member, bot.Name, media ? ", media included" : string.Empty);
        }

        private static Bot FindBot(string name)
        {
            var bot = Bot.GetByName(name);
            Program.Require(bot != null, "no bot named " + name);
            return bot;
        }

        /// <summary>
        /// All refusals go through here: the message becomes the text Main prints after "refused:".
        /// </summary>
        private static void Require(bool condition, string refusal)
        {
            if (!condition)
            {
                throw new InvalidOperationException(refusal);
            }
        }
    }
}
