/*
 * Abstract base for game events: a Behaviour whose subclasses must each implement Start.
 */
using System.Runtime.CompilerServices;
using BehavioursFramework;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.Common.Events
{
    public abstract class Event : Behaviour
    {
        protected abstract void Start();
        
        protected Event()
        {
            
        }
    }
}
