namespace RespectMoneyPower.Models
{
    public enum AttitudeEventType
    {
        /// <summary>
        /// Each value is the signed attitude change for that event, so the type can be cast
        /// straight to a number.
        /// </summary>
        MemberKilled = -10,
        RivalMemberKilled = 5, // Attitude increases if a rival gang member was killed
        AlliedMemberKilled = -5, // Attitude decreases if an allied gang member was killed
        SellingOnTurf = -2, // Attitude decreases when drugs are sold on a rival's turf
        Trespassing = -1 // Attitude slightly decreases when entering a rival's turf
    }
}
