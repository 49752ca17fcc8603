/*
 * Makes a ped call the police on the player. Once the player is farther than ReportDistance, the
 * ped turns toward them and takes out a phone. It may speak a cop-call line, and after
 * PhoneCallDuration puts the phone away and raises the wanted level. Phases run in order 0 to 3.
 * Terminate ends the behaviour early if the ped dies or flees.
 */
using System;
using GTA;
using GTA.Native;
using GTA.Math;
using RespectMoneyPower.Logic;
using static RespectMoneyPower.Main;
using BehavioursFramework;

namespace RespectMoneyPower.Behaviours
{
    public class SnitchBehaviour : PedBehaviour
    {
        private GameTimer callTimer;
        private const int PhoneCallDuration = 8000;
        public override Ped Ped { get; set; }
        private readonly float ReportDistance = 10f;

        public SnitchBehaviour(Ped ped) : base(ped)
        {
            Ped.Task.LookAt(Player);
        }

        public override void Update()
        {
            switch (Phase)
            {
                case 0:
                    if (DistanceToPlayer > ReportDistance)
                    {
                        ClearTasksImmediately();                    
                        Ped.Task.TurnTo(Player);
                        // Random pause of 2000 to 4990 ms before the call.
                        Wait(Random.Next(200, 500) * 10);
                        Phase++;
                    }
                    break;

                case 1:
                    Ped.Task.UseMobilePhone();
                    // The timer starts when the phone comes out, so the 2000 ms wait below counts
                    // toward the 8000 ms call.
                    callTimer = new GameTimer(PhoneCallDuration);
                    Wait(2000);
                    Phase++;
                    break;

                case 2:
                    var speech = "PHONE_CALL_COPS";
                    // Speaks only if this ped's voice has the context, otherwise the call stays
                    // silent.
                    if (Function.Call<bool>(Hash.DOES_CONTEXT_EXIST_FOR_THIS_PED, Ped, speech, false))
                    {
                        Ped.PlayAmbientSpeech(speech, SpeechModifier.Force);
                    }
                    Phase++;
                    break;

                case 3:
                    if (callTimer.Ended)
                    {
                        Ped.Task.ClearLookAt();
                        Ped.Task.PutAwayMobilePhone();
                        // Only turns a clean record into one star. An existing wanted level is
                        // left unchanged.
                        if (Game.Player.WantedLevel == 0)
                        {
                            Game.Player.WantedLevel++;
                        }
                        ReturnToPreviousTask();
                        Finish();
                    }
                    break;
            }
        }

        public override bool Terminate => Ped == null || Ped.IsDead || Ped.IsFleeing;

        public override void Finish()
        {
            Finished = true;
            Main.ObjectPool.Remove(this);
        }
    }
}
