/*
 * Names the three description layouts a component can use: default, banner or zone.
 */
using LemonUI.Elements;
using LemonUI;
using RespectMoneyPower.Models;
using RespectMoneyPower.Common;
using LemonUI.Menus;
using RespectMoneyPower.View.Menus;

namespace RespectMoneyPower.View.Components
{
    public enum DescriptionType
    {
        Default,
        Banner,
        Zone
    }
}
