/*
 * Names the node kinds: any road, road, offroad and water.
 */
namespace RespectMoneyPower.Common.Map
{
    public enum NodeType
    {
        AnyRoad = 0,
        Road = 1,
        Offroad = 2,
        Water = 3,
    }
}
