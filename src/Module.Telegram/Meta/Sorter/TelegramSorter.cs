/*
 * Model sorter whose Sort step adds no ordering.
 */
using CALRIBEX.LANVARO.Sorter;
using CALRIBEX.LANVARO.Model.Telegram;

namespace CALRIBEX.LANVARO.Meta.Sorter
{
    public class TelegramSorter : ModelSorter
    {
        protected override void Sort()
        {

        }
    }
}
