namespace RespectMoneyPower
{
    /// <summary>
    /// A debug readout of the last value set by the code.
    /// </summary>
    public static class ValueDebug
    {
        public static string Text;
    }
}
