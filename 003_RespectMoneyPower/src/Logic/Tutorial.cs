/*
 * Queues help-text messages and shows them one at a time, pausing for each message's duration, and
 * keeps the list of completed tutorial types. A caller checks Active and then calls Show. The
 * queue and timer are marked NonSerialized, and Load is what recreates the queue.
 */
using GTA;
using GTA.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RespectMoneyPower.Logic
{
    [System.Serializable]
    public class Tutorial
    {


        public List<TutorialType> CompletedTutorials { get; set; } = new List<TutorialType>();

        [System.NonSerialized]
        private Queue<(string message, int time)> Tutorials;

        public Tutorial()
        {
            Load();
        }

        public void Load()
        {
            Tutorials = new Queue<(string message, int time)>();
        }



        [System.NonSerialized]
        private int Timer;
        public bool IsWaiting { get => Game.GameTime < Timer; }
        /// <summary>
        /// The delay replaces the current wait, so adding messages can also lengthen or shorten a
        /// pause already running.
        /// </summary>
        public void Add(int delay, params (string message, int timeMs)[] args)
        {
            foreach (var arg in args)
            {
                Tutorials.Enqueue(arg);
            }
            Wait(delay);
        }

        public void Show()
        {
            // Dequeue throws InvalidOperationException on an empty queue, so call Show only while
            // Active is true.
            var tut = Tutorials.Dequeue();

            Screen.ShowHelpText(tut.message, tut.time, true, false);
            Wait(tut.time);
        }

        public void Wait(int ms)
        {
            Timer = Game.GameTime + ms;
        }
        public bool Active { get => Tutorials.Any() && !IsWaiting; }

        public void MarkTutorialCompleted(TutorialType tutorial)
        {
            if (!CompletedTutorials.Contains(tutorial))
            {
                CompletedTutorials.Add(tutorial);
            }
        }

        public bool IsTutorialCompleted(TutorialType tutorial)
        {
            return CompletedTutorials.Contains(tutorial);
        }


    }
}
