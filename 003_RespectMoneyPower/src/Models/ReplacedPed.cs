/*
 * Swaps a ped for a member of a turf's gang with a fade. On each Process call, at most once per
 * timer wait, it lowers the ped's opacity by 15 until zero and then replaces the ped. It then
 * raises the new ped's opacity by 15 until full and removes itself from Main.ObjectPool. Starting
 * from 255, that is 17 steps out and 17 steps in.
 */
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Logic;

namespace RespectMoneyPower.Models
{
    public class ReplacedPed : IProcessable
    {
        Ped ped;
        bool replaced;

        readonly Turf turf;
        readonly GameTimer timer = new();

        const int changeRate = 15;

        public ReplacedPed(Ped ped, Turf turf)
        {
            this.ped = ped;
            this.turf = turf;
        }

        public void Process()
        {
            if (timer.IsWaiting)
                return;

            if (!replaced)
            {
                FadeOutPed();
            }
            else
            {
                FadeInPed();
            }
        }

        private void FadeOutPed()
        {
            if (ped.Opacity > 0)
            {
                ped.Opacity -= changeRate;
                timer.Wait(1);
            }
            else
            {
                ReplacePed();
                replaced = true;
            }
        }

        private void FadeInPed()
        {
            if (ped.Opacity < 255)
            {
                ped.Opacity += changeRate;
                timer.Wait(1);
            }
            else
            {
                Main.ObjectPool.Remove(this);
            }
        }

        /// <summary>
        /// Scenario use and the best weapon are read before Delete, because the old ped is gone
        /// afterwards. The new ped uses the turf gang's random model at the same heading, one unit
        /// lower. If creation fails, the replacement is dropped from the pool.
        /// </summary>
        private void ReplacePed()
        {
            Vector3 position = ped.Position;
            float heading = ped.Heading;

            position.Z -= 1f;

            var isInScenario = Function.Call<bool>(Hash.IS_PED_USING_ANY_SCENARIO, ped);
            var weapon = ped.Weapons.BestWeapon;
            ped.Delete();

            ped = World.CreatePed(turf.Gang.RandomModel, position, heading);
            if (ped == null)
            {
                Main.ObjectPool.Remove(this);
            }
            else
            {
                ConfigureNewPed(ped, weapon, isInScenario, position);
                ped.Opacity = 0;
            }
        }

        /// <summary>
        /// Gives the new ped the old ped's weapon and ammo and the gang's relationship group. A
        /// former scenario ped wanders from the old spot as a scenario ped, and others wander as
        /// ambient peds. Finally the ped is mapped to the turf and offered to
        /// MissionHandler.TryMission.
        /// </summary>
        private void ConfigureNewPed(Ped newPed, Weapon weapon, bool wasInScenario, Vector3 position)
        {
            newPed.RelationshipGroup = turf.Gang.RelationshipGroup;
            newPed.Weapons.Give(weapon.Hash, weapon.Ammo, false, true);

            if (wasInScenario)
            {
                Function.Call(Hash.TASK_WANDER_STANDARD, newPed, position.X, position.Y, position.Z, 2.0f, 0);
                newPed.PopulationType = EntityPopulationType.RandomScenario;
            }
            else
            {
                newPed.Task.Wander();
                newPed.PopulationType = EntityPopulationType.RandomAmbient;
            }

            PedHandler.PedTurfMapping.Add(newPed, turf);
            Main.MissionHandler.TryMission(newPed);
        }
    }
}
