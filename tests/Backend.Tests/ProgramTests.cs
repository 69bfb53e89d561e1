/*
 * Drives the command-line entry point against the in-process Bot API server and its store,
 * checking exit codes and printed output: 0 when a command succeeds, 2 when it is refused, and 1
 * with a usage line when arguments are missing.
 */
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Meta.Workflow;
using System;
using System.IO;
using Xunit;

namespace Backend.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ManagerCommandsRunThroughMain()
        {
            using (var telegram = new TelegramServer())
            {
                var output = new StringWriter();
                Console.SetOut(output);
                Console.SetError(output);
                // Main finds its store through MQ_DATABASE, which here names the server's fresh
                // file.
                Environment.SetEnvironmentVariable("MQ_DATABASE", telegram.Database);

                Assert.Equal(0, Program.Main(new[] { "bot", "Shop", "Shop assistant", "1:Shop" }));
                // The empty public name is refused with 2, so the bot Desk is never created.
                Assert.Equal(2, Program.Main(new[] { "bot", "Desk", string.Empty, "1:Desk" }));
                // Member 55 does not exist until it has written to the bot, so this grant is
                // refused.
                Assert.Equal(2, Program.Main(new[] { "grant", "Shop", "55" }));
                // A /start and one poll register member 55 with Shop, after which the grant, here
                // with media rights, succeeds.
                telegram.Write("1:Shop", new { id = 55, first_name = "Ann", text = "/start" });
                new TelegramMessagePoller().Apply();
                Assert.Equal(0, Program.Main(new[] { "grant", "Shop", "55", "media" }));
                // Desk was never created, so granting on it is refused.
                Assert.Equal(2, Program.Main(new[] { "grant", "Desk", "55" }));
                // Push is not an operating mode, so it is refused. Webhook with a URL is set on
                // Telegram, as the server then reports.
                Assert.Equal(2, Program.Main(new[] { "mode", "Shop", "Push" }));
                Assert.Equal(0, Program.Main(new[] { "mode", "Shop", "Webhook", "https://example.org/hook" }));
                Assert.Equal("https://example.org/hook", telegram.Webhook("1:Shop"));
                Assert.Equal(1, Program.Main(new[] { "grant", "Shop" }));
                Assert.Contains("usage:", output.ToString());

                output.GetStringBuilder().Clear();
                Assert.Equal(0, Program.Main(new[] { "members" }));
                // members prints one line per member, with name, status and bots separated by
                // tabs; Ann is active after the grant.
                Assert.Equal("Ann\tactive\tShop", output.ToString().Trim());
            }
        }
    }
}
