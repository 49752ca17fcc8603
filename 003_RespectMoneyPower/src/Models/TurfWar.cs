/*
 * Counts player kills near rival turf and starts a turf war once the count reaches
 * Turf.KillThreshold. During the war a kills bar and an integrity bar are shown. The flag, the
 * counter, the bars and the cooldown timer are all static, so every TurfWar instance shares them.
 * The bars are built once, by whichever instance is created first, and added to UI.Pool. Update
 * must be polled: it ends the war when the player is out of combat and the cooldown set by the
 * last counted kill has ended.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RespectMoneyPower.Logic;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.TimerBars;
using LemonUI.Menus;
using Screen = GTA.UI.Screen;

namespace RespectMoneyPower.Models
{
    public class TurfWar
    {
        public static bool Active;
        public static int CurrentKills { get; private set; }

        private static TimerBarCollection Objectives;
        private static TimerBar KillsObjective;
        private static TimerBarProgress IntegrityObjective;

        private const int CooldownInterval = 30000;

        private static BehavioursFramework.GameTimer cooldownTimer = new BehavioursFramework.GameTimer();

        private Turf turf;

        public TurfWar(Turf turf)
        {
            this.turf = turf;
            InitializeObjectives();
        }

        public void InitializeObjectives()
        {
            // Each new instance resets the shared kill count, even if a war is active.
            CurrentKills = 0;
            // Because the bars exist only once, Active is reset to false only when the first
            // instance is built.
            if (KillsObjective == null)
            {
                Active = false;
                KillsObjective = new TimerBar("Kills", "0") { Color = Color.Red };
                IntegrityObjective = new TimerBarProgress("Integrity");

                Objectives = new TimerBarCollection(new[] { KillsObjective, IntegrityObjective })
                {
                    Visible = false
                };

                UI.Pool.Add(Objectives);
            }
        }

        // Method to increment the kill counter
        public void ProcessKill(bool playerKill)
        {
            // A kill counts only when the player made it, the turf is a rival turf, and the player
            // is less than 100 units from the turf polygon.
            if(playerKill && turf.IsRivalTurf && turf.Area.GetClosestDistanceToPoint(Game.Player.Character.Position) < 100f)
            {
                CurrentKills++;
                KillsObjective.Info = CurrentKills.ToString();

                // Update progress
                IntegrityObjective.Progress = turf.Integrity * 0.5f;

                // Each counted kill calls Wait with 30000 ms on the shared timer. ProcessTurfWar
                // later checks that timer's Ended flag.
                cooldownTimer.Wait(CooldownInterval);

                // The Active test keeps further kills during a war from starting it again.
                if (!Active && CurrentKills >= Turf.KillThreshold)
                {
                    StartTurfWar();
                }
            }
        }

        public void StartTurfWar()
        {
            Active = true;
            // Objectives is assigned in InitializeObjectives, which the constructor calls, so the
            // bars exist by the time a war can start.
            Objectives.Visible = true;
            Screen.StartEffect(ScreenEffect.MinigameEndNeutral);
            Audio.PlaySoundFrontend("CHECKPOINT_NORMAL", "HUD_MINI_GAME_SOUNDSET");

            // Enqueue tutorials
            // Queued only on the first war.
            if (!Main.Tutorials.IsTutorialCompleted(TutorialType.TurfWar))
            {
                var firstKillsTutorial = "You're in a ~r~Turf War~w~! Inflict casualties on rival gang members to weaken the enemy's hold on the territory.";
                var firstIntegrityTutorial = "Each enemy you take down reduces the territory's integrity. Drop it to zero to capture the turf for your gang.";
                Main.Tutorials.Add(0, (firstKillsTutorial, 6000), (firstIntegrityTutorial, 8000));
                Main.Tutorials.MarkTutorialCompleted(TutorialType.TurfWar);
            }
        }

        public void Update()
        {
            if (Active)
            {
                ProcessTurfWar();
            }
        }

        private void ProcessTurfWar()
        {
            // Both conditions are required, so a war continues while the player is still fighting,
            // even after the cooldown has ended.
            if (!Main.PlayerIsInCombat && cooldownTimer.Ended)
            {
                StopTurfWar();
            }
        }

        public void StopTurfWar()
        {
            Active = false;
            Objectives.Visible = false;
            // Clearing the count means the next war again needs the full threshold of kills.
            CurrentKills = 0;
        }
    }
}
