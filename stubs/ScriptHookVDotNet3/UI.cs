// Plain stand-in for the game and its script hook: what the game shows is printed as one line; elements keep their values and draw nothing.
using System.Drawing;
using System.IO;

namespace GTA.UI
{
    public static class Notification
    {
        /// <summary>
        /// Returns 0 and ignores blinking, where the script hook posts a feed notification and
        /// returns the game's handle for it.
        /// </summary>
        public static int Show(string message, bool blinking = false)
        {
            StandIn.Print("notify: " + message);
            return 0;
        }

        public static int PostTicker(string message, bool isImportant, bool cacheMessage = true)
        {
            StandIn.Print("notify: " + message);
            return 0;
        }

        public static int PostTickerForced(string message, bool isImportant, bool cacheMessage = true) => PostTicker(message, isImportant, cacheMessage);
    }

    public static class Screen
    {
        internal static string LastHelp;
        private static int helpShownAt = -1;

        public static void ShowHelpText(string helpText, int duration = -1, bool beep = true, bool looped = false)
        {
            LastHelp = helpText;
            StandIn.Print("help: " + helpText);
        }

        // Shown frame after frame: printed when the text changes or comes back after a frame without it.
        public static void ShowHelpTextThisFrame(string helpText, bool beep = true)
        {
            if (helpText != LastHelp || StandIn.Time - helpShownAt > StandIn.FrameMs)
            {
                ShowHelpText(helpText);
            }
            helpShownAt = StandIn.Time;
        }

        public static void ShowSubtitle(string message, int duration = 2500)
        {
            StandIn.Print("subtitle: " + message);
        }

        /// <summary>
        /// Starts nothing here, unlike the script hook, which plays the named screen effect.
        /// </summary>
        public static void StartEffect(ScreenEffect effectName, int duration = 0, bool looped = false)
        {
        }

        public static void StopEffect(ScreenEffect effectName)
        {
        }

        public static void StopEffects()
        {
        }
    }

    public enum ScreenEffect
    {
        FocusIn,
        FocusOut,
        MinigameEndNeutral,
    }

    public enum Font
    {
        ChaletLondon = 0,
        Pricedown = 7,
    }

    public enum Alignment
    {
        Center = 0,
        Left = 1,
        Right = 2,
    }

    public abstract class Element
    {
        public Color Color { get; set; } = Color.White;
        public PointF Position { get; set; }

        public void Draw()
        {
        }
    }

    public class Sprite : Element
    {
        public Sprite(string textureDict, string textureName, SizeF size, PointF position)
        {
            Size = size;
            Position = position;
        }

        public SizeF Size { get; set; }
    }

    // Loads its picture from a file, as the game does.
    public class CustomSprite : Element
    {
        public CustomSprite(string filename, SizeF size, PointF position)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(Path.GetFullPath(filename));
            }
            Size = size;
            Position = position;
        }

        public SizeF Size { get; set; }
    }
}
