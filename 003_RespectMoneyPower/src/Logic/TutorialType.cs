/*
 * Names the tutorial topics, from dealing and reputation through mugging and turf war.
 */
using LemonUI.Scaleform;
using RespectMoneyPower.Models;


namespace RespectMoneyPower.Logic
{
    public enum TutorialType
    {
        Dealing,
        Reputation,
        Dealers,
        Recruits,
        Hustle,
        Mugging,
        TurfWar,
    }
}
