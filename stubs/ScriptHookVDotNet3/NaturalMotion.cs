// Plain stand-in for the game and its script hook: the NaturalMotion namespace, which callers import and nothing uses.
namespace GTA.NaturalMotion
{
    internal static class Euphoria
    {
    }
}
