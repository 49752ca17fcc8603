namespace RespectMoneyPower.Common.Map
{
    using System;

    /// <summary>
    /// Bit flags that combine; All (255) sets all eight bits, the four sides and the four corners.
    /// </summary>
    [Flags]
    public enum BorderFlags
    {
        None = 0,          // No border
        Top = 1 << 0,      // Top border (00000001)
        Bottom = 1 << 1,   // Bottom border (00000010)
        Left = 1 << 2,     // Left border (00000100)
        Right = 1 << 3,    // Right border (00001000)
        TopLeft = 1 << 4,       // Top-left corner (00010000)
        TopRight = 1 << 5,     // Top-right corner (00100000)
        BottomLeft = 1 << 6, // Bottom-left corner (01000000)
        BottomRight = 1 << 7, // Bottom-right corner (10000000)
        All = 255 // Full border (11111111)
    }
}
