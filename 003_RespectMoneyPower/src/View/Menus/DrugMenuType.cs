using LemonUI.Menus;
using RespectMoneyPower.Common;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Panels;
using RespectMoneyPower.Services;

namespace RespectMoneyPower.View.Menus
{
    /// <summary>
    /// Picks which mode the drug menu opens in.
    /// </summary>
    public enum DrugMenuType
    {
        Inventory,
        Exchange,
        Buy,
        Sell
    }
}
