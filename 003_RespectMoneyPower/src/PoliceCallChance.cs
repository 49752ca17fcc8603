/// <summary>
/// Police call chance levels in the global namespace, from None at 0 up to High at 20.
/// </summary>
public enum PoliceCallChance
{
    None = 0,
    VeryLow = 5,
    Low = 10,
    Medium = 15,
    High = 20
}
