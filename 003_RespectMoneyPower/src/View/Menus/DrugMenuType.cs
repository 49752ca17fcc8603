/*
 * Names four drug menu modes: inventory, exchange, buy and sell.
 */
using LemonUI.Menus;
using RespectMoneyPower.Common;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.View.Menus
{
    public enum DrugMenuType
    {
        Inventory,
        Exchange,
        Buy,
        Sell
    }
}
