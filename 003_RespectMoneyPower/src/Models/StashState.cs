/*
 * Names five stash states, including being carried and being in a vehicle.
 */
namespace RespectMoneyPower.Models
{
    public enum StashState
    {
        Collectable,
        Placing,
        Default,
        Carrying,
        InVehicle
    }
}
