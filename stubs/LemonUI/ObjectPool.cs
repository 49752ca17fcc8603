// Replacement of the LemonUI menu library (plain stand-in): the pool that runs the visible menu's navigation and draws what is visible.
using System.Collections.Generic;
using System.Linq;
using LemonUI.Menus;
using LemonUI.Scaleform;
using LemonUI.TimerBars;

namespace LemonUI
{
    internal interface IPoolObject : IDrawable
    {
        bool Visible { get; set; }
    }

    public class ObjectPool
    {
        private readonly List<IPoolObject> objects = new List<IPoolObject>();

        public void Add(NativeMenu menu) => objects.Add(menu);
        public void Add(TimerBarCollection bars) => objects.Add(bars);
        public void Add(BigMessage message) => objects.Add(message);
        public void Remove(BigMessage message) => objects.Remove(message);

        /// <summary>
        /// The first visible menu takes the frame's navigation, then everything visible is drawn.
        /// </summary>
        public void Process()
        {
            var snapshot = objects.ToList();
            snapshot.OfType<NativeMenu>().FirstOrDefault(m => m.Visible)?.ProcessControls();
            foreach (IPoolObject o in snapshot.Where(o => o.Visible))
            {
                o.Draw();
            }
        }
    }
}

namespace LemonUI.Modding
{
    // The script imports this namespace and calls nothing in it.
    internal static class Namespace
    {
    }
}
