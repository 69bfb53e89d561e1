/*
 * Gives the manager profile create and update rights on bots and update rights on members, with
 * the limits below.
 */
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Model.Telegram;

namespace CALRIBEX.LANVARO.Meta.Security.UserProfile
{
    public class VirtualAssistantManagerProfile : CodedAccessProfile
    {
        protected override void Configure()
        {
             // Bot names cannot be changed and API keys are not readable.
             this.Set<Bot>().AllowAllCreate().AllowAllUpdate().DenyUpdate(i=>i.Name).DenyRead(i=>i.ApiKey);
            this.Set<BotMember>().AllowAllUpdate();
        }
    }
}
