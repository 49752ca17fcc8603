using System;

namespace RespectMoneyPower.Common.Spatial
{
    /// <summary>
    /// Same bit layout as Map.BorderFlags, so a cast between the two keeps the meaning; All equals
    /// 255.
    /// </summary>
    [Flags]
    public enum BorderFlags
    {
        None = 0,            // No borders
        Top = 1 << 0,        // 00000001 - Top border
        Bottom = 1 << 1,     // 00000010 - Bottom border
        Left = 1 << 2,       // 00000100 - Left border
        Right = 1 << 3,      // 00001000 - Right border
        TopLeft = 1 << 4,       // 00010000 - Top-left corner
        TopRight = 1 << 5,     // 00100000 - Top-right corner
        BottomLeft = 1 << 6, // 01000000 - Bottom-left corner
        BottomRight = 1 << 7, // 10000000 - Bottom-right corner
        All = 255 // 11111111 - All borders
    }
}
