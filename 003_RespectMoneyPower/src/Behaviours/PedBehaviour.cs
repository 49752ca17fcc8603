/*
 * Serves as the base for per-ped behaviours driven each tick through Process. Process does nothing
 * while the shared timer is waiting or Finished is set; otherwise it calls the subclass's Finish
 * when Terminate holds, or Update when it does not. The constructor records where a scenario ped
 * stood and its heading, so ReturnToPreviousTask can later send the ped back to that scenario or
 * off wandering. The other members wrap native calls for line of sight, facing, blips, speech and
 * task clearing, for use by subclasses.
 */
using System;
using System.Linq;

namespace RespectMoneyPower.Behaviours;

using BehavioursFramework;
using GTA; 
using GTA.Math; 
using GTA.Native; 
using Models;
using Blip = GTA.Blip;
using Ped = GTA.Ped;

public abstract class PedBehaviour : IProcessable, IUpdatable
{
    protected Vector3 ScenarioPosition { get; set; }
    protected float   InitialHeading   { get; set; }
    public bool IsWaiting => timer.IsWaiting;

    public bool IsComplete = false;
    public int  Interval   { get; set; }
    public int  Phase      = 0;

    public bool Finished        = false;
    public const float CentralVisionAngle = 60f;

    private readonly GameTimer timer = new GameTimer();

    public abstract Ped    Ped       { get; set; }
    public Blip            Blip      { get; set; }

    protected PedBehaviour(Ped ped)
    {
        Ped = ped;

        // Only scenario peds record a position; for other peds ScenarioPosition keeps its default
        // value.
        if (Ped.GetConfigFlag(PedConfigFlagToggles.IsScenarioPed))
            ScenarioPosition = Ped.Position;

        InitialHeading  = Ped.Heading;
    }

    internal Ped    Player          => Game.Player.Character;
    public   float  DistanceToPlayer => Ped.Position.DistanceTo(Player.Position);
    public   bool   SeesPlayer       => Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY_IN_FRONT, Ped, Player);
    public   bool   FacingPlayer     => IsFacingPed(Player, CentralVisionAngle);

    protected PedBehaviour() { }
    /// <summary>
    /// Terminate is checked before Update on every tick, and until Finished is set, a true
    /// Terminate calls Finish again on each tick.
    /// </summary>
    public void Process() { if (!IsWaiting && !Finished) { if (Terminate) Finish(); else Update(); } }
    public void Wait(int ms) { timer.Wait(ms); }
    public bool IsSitting => Ped.GetConfigFlag(PedConfigFlagToggles.IsSitting);
    
    internal Inventory PlayerInventory => Main.PlayerInventory;

    public abstract bool Terminate { get; }
    public abstract void Update();
    public abstract void Finish();
    
    public void ClearTasksImmediately()
    {
        if (!IsSitting)
        {
            // A non-sitting ped still running a scenario is told to exit it immediately before all
            // tasks are cleared; sitting peds skip this step and only have their tasks cleared.
            if (Function.Call<bool>(Hash.IS_PED_ACTIVE_IN_SCENARIO, Ped))
            {
                Function.Call(Hash.SET_PED_SHOULD_PLAY_IMMEDIATE_SCENARIO_EXIT, Ped);
            }
        }

        Ped.Task.ClearAll();
    }

    public void ReturnToPreviousTask()
    {
        if (IsSitting) return;

        bool scenarioExists = Function.Call<bool>(Hash.DOES_SCENARIO_EXIST_IN_AREA, //This is needed to see if the scenario point is still valid in order to use it again
            ScenarioPosition.X, ScenarioPosition.Y, ScenarioPosition.Z, 2f, true);

        // If a scenario point still exists within 2 units of the saved position, the ped reuses
        // the nearest one; otherwise it wanders, passing the saved heading when that heading is
        // non-zero.
        if (scenarioExists)
        {
            Function.Call(Hash.TASK_USE_NEAREST_SCENARIO_TO_COORD, Ped, ScenarioPosition.X, ScenarioPosition.Y, ScenarioPosition.Z, 2f, -1);
        }
        else
        {
            if (InitialHeading != 0)
            {
                Function.Call(Hash.TASK_WANDER_STANDARD, Ped, InitialHeading, 0);
            }
            else
            {
                Ped.Task.Wander(40000.0f, false);
            }
        }
    }

    public void TurnToStreet()
    {
        var target = World.GetNextPositionOnStreet(Ped.Position);
        // Vector3.Zero is treated as no street position found, and in that case the ped is left as
        // it is.
        if (target != Vector3.Zero)
        {
            Ped.Task.TurnTo(target, 1000);
        }
    }

    public void AddBlip()
    {
        Blip    =  Ped.AddBlip();
        
        // Registering in Main.Blips keeps the blip in the shared list as well as in the Blip
        // property.
        Main.Blips.Add(Blip);
    }

    public bool IsFacingPed(Ped ped, float angle)
    {
        return Function.Call<bool>(Hash.IS_PED_FACING_PED, Ped, ped, angle);
    }

    public bool IsPlayerFacingPed(float angle)
    {
        return Function.Call<bool>(Hash.IS_PED_FACING_PED, Player, Ped, angle);
    }

    public bool PlayerFacing(float angle)
    {
        return Function.Call<bool>(Hash.IS_PED_FACING_PED, Player, Ped, angle);
    }

    public bool IsActiveInScenario()
    {
        return Function.Call<bool>((Hash)0x295E3CCEC879CCD7, Ped);
    }

    public void Delete()
    { 
        // Both calls are null-conditional, so Delete works on a behaviour with no blip; it sets
        // IsComplete but not Finished.
        Blip?.Delete(); 
        Ped?.SetIsPersistentNoClearTask(false);

        IsComplete = true;
    }

    public void TaskAgitatedAction(Ped ped)
    {
        Function.Call(Hash.TASK_AGITATED_ACTION_CONFRONT_RESPONSE, Ped, ped);
    }

    public bool IsAgitated => Ped.GetConfigFlag(PedConfigFlagToggles.IsAgitated);

    public bool HasClearLineOfSight(Ped ped, bool front = false)
    {
        if (front)
        {
            return Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY_IN_FRONT, Ped, ped);
        }
        else
        {
            return Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY, Ped, ped);
        }
    }

   public static readonly Random Random = new();
       
    public void PlayRandomSpeech(params string[] speeches)
    {
        // Every speech is played, in a shuffled order: for ("A", "B", "C") the random sort keys
        // might give B, C, A.
        speeches = speeches.OrderBy(x => Random.Next()).ToArray();

        foreach(var speech in speeches)
            Ped.PlayAmbientSpeech(speech, SpeechModifier.Force);
    }
}
