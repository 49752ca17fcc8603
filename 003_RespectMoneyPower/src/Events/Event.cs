/*
 * Base class for scripted world events: subclasses implement Start, Update and Finish, while
 * Process gates Update behind a shared pause timer and the Finished flag.
 */
using BehavioursFramework;
using GTA;
using GTA.Math;
using LemonUI.Menus;
using System;
using System.Windows.Forms;

namespace RespectMoneyPower.Events
{
    public abstract class Event : IProcessable, IUpdatable
    {
        public static readonly Random Random = new Random();

        public Ped Player => Game.Player.Character;

        public bool IsFinished = false;
        public int Phase;
        public bool Finished;
        public int Interval;

        private GameTimer timer = new GameTimer();
        protected Event() { } 

        public bool IsWaiting => timer.IsWaiting;

        public void Wait(int ms)
        {
            timer.Wait(ms);
        }

        public void Process()
        {
            if (!IsWaiting && !Finished)
            {
                // Setting IsFinished routes the next unpaused Process call to Finish instead of
                // Update.
                if (IsFinished) { Finish(); return; }
                Update();
            }
        }

        protected abstract bool Start();
        public abstract void Update();
        public abstract void Finish();
    }
}
