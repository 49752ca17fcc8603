// Replacement of the LemonUI menu library (plain stand-in): timer bars keep their values and draw nothing.
using System.Drawing;

namespace LemonUI.TimerBars
{
    public class TimerBar
    {
        public string Info { get; set; }
        public Color Color { get; set; } = Color.White;

        public TimerBar(string title, string info)
        {
            Info = info;
        }
    }

    public class TimerBarProgress : TimerBar
    {
        public float Progress { get; set; }

        public TimerBarProgress(string title) : base(title, string.Empty)
        {
        }
    }

    public class TimerBarCollection : IPoolObject
    {
        public bool Visible { get; set; } = true;

        public TimerBarCollection(params TimerBar[] bars)
        {
        }

        public void Draw() { }
    }
}
