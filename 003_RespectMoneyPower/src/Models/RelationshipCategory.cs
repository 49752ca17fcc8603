/*
 * Ranks relationships from VeryFriendly at 0 to Hostile at 4.
 */
namespace RespectMoneyPower.Models
{
    public enum RelationshipCategory
    {
        VeryFriendly = 0,
        Friendly = 1,
        Neutral = 2,
        Tense = 3,
        Hostile = 4,
    }
}
