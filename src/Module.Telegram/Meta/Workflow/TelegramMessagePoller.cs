/*
 * Fetches new Telegram updates for each bot in polling mode, hands each one to a MessageProcessor,
 * and saves the highest update ID and the poll time so the next run resumes after them.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Telegram;
using System;
using System.Linq;
using CALRIBEX.LANVARO.Workflow;
using CALRIBEX.LANVARO.Api.Telegram;

namespace CALRIBEX.LANVARO.Meta.Workflow
{
    public class TelegramMessagePoller : IPackage
    {
        public void Apply()
        {
            var bots = (from i in EntityStore.Query<CALRIBEX.LANVARO.Model.Telegram.Bot>() where i.Settings.Mode == OperatingMode.Polling select i);

            if (bots.Count() > 0)
            {
                foreach (var bot in bots)
                {
                    // Makes sure a settings object exists before the offset is read below.
                    if (bot.Settings == null)
                    {
                        bot.Settings = new BotSettings();
                    }

                    var client = new CALRIBEX.LANVARO.Api.Telegram.Client.TelegramClient(bot.ApiKey);
                    // Asks only for updates after the stored one: offset 41 requests from 42.
                    var updates = client.GetUpdates(bot.Settings.Offset + 1);

                    if (updates.Count() > 0)
                    {
                        var processor = new MessageProcessor();

                        foreach (var update in updates)
                        {
                            processor.Process(bot, update);
                        }

                        // If updates 42 to 45 arrive, the offset becomes 45.
                        bot.Settings.Offset = updates.Max(i => i.update_id);
                    }

                    // Set and saved even when no updates came back.
                    bot.Settings.LastPollDateTime = DateTime.UtcNow;
                    EntityHelper.Save(bot, false);
                }
            }
        }

    }
}
