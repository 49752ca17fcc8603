/*
 * Stages a curbside sale: a gang car drives to a spot beside a random idle buyer near the player,
 * parks, and serves that buyer before driving off. The static Start builds the event, and the
 * instance Start picks the buyer, spawns the vehicle squad and wires its Arrived event. Update
 * then drives the squad and the buyer behaviour each tick. OnArrived puts the event into selling
 * mode, Cruise sends the car away once the buyer is done, and the next Update that runs calls
 * Finish.
 */
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Behaviours;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RespectMoneyPower.Events
{
    public class CarDeal : Event
    {
        private readonly Gang gang;
        private (Vector3, float) parkPosition;
        private VehicleSquad squad;
        private RelationshipGroup relationshipGroup;
        
        /// <summary>
        /// Created in Start alongside the squad, processed on every Update and polled for
        /// IsComplete to end the sale.
        /// </summary>
        private BuyerBehaviour buyerBehaviour;

        private List<Ped> potentialCustomers;
        private GameTimer patrolTimer;

        /// <summary>
        /// Set by OnArrived; until then a completed buyer behaviour does not trigger Cruise.
        /// </summary>
        private bool isSellingDrugs; 
        /// <summary>
        /// Set by Cruise; the next Update that runs after the 5-second wait calls Finish.
        /// </summary>
        private bool finished;

        private CarDeal(Gang gang)
        {
            this.gang = gang;
        }

        public static bool Start(Gang gang)
        {
            var deal = new CarDeal(gang);
            deal.relationshipGroup = gang.RelationshipGroup;

            // The event joins the object pool only when the instance Start found a buyer and
            // created a squad.
            if (deal.Start())
            {
                Main.ObjectPool.Add(deal);
                return true;
            }
            return false;
        }

        protected override bool Start()
        {
            var peds = World.GetNearbyPeds(Player.Position, 50).Where(
                ped => Main.IsPotentialBuyer(ped) && ped != Game.Player.Character && ped.IsIdle)
                .ToList();
            
            if (!peds.Any()) return false;

            var selectedPed = peds[Main.Random.Next(peds.Count)];
            // The street node nearest the buyer supplies the park heading and a point that is then
            // moved to the road side; the heading stays unchanged.
            parkPosition = Main.GetNextPositionOnStreetWithHeading(selectedPed.Position, Main.Nodetype.Road);
            parkPosition = (Main.GetPointOnRoadSide(parkPosition.Item1), parkPosition.Item2);

            squad = VehicleSquad.TryCreate(gang, parkPosition.Item1, true, relationshipGroup, null, false, false);
            if (squad != null)
            {
                squad.DriveTo(parkPosition.Item1, 5, 15);
                squad.Arrived += OnArrived;

                buyerBehaviour = new BuyerBehaviour(selectedPed, squad.Driver, squad.Vehicle);
                
                
                var clientDrugsInventory = new Inventory(InventoryType.StreetDealer);
                clientDrugsInventory.Owner = squad.Driver;

                Main.PickupHandler.Add(squad.Driver, clientDrugsInventory);
                return true;
            }
            return false;
        }

        public override void Update()
        {
            squad.Process();
            buyerBehaviour.Process();
            
            if(!finished && isSellingDrugs && buyerBehaviour.IsComplete)
            {
                Cruise();
                Wait(5000);
            }
            else if (finished)
            {
                Finish();
            }
        }

        private void OnArrived(object sender, EventArgs e)
        {
            if (squad != null)
            {
                isSellingDrugs = true;
                squad.State = SquadState.Waiting;
                squad.Phase = 0;
                squad.Driver.Task.ParkVehicle(squad.Vehicle, parkPosition.Item1, parkPosition.Item2,
                    ParkType.PullOver, 20, true);
                buyerBehaviour.State = BuyerBehaviour.BuyerState.BuyingFromVehicle;
            }
        }
        private void Cruise()
        {
            foreach (var ped in squad.Peds)
            {
                ped.Task.CruiseWithVehicle(squad.Vehicle, Main.GetRoadSpeed(squad.Vehicle.Position), VehicleDrivingFlags.None);
                ped.KeepTaskWhenMarkedAsNoLongerNeeded = true;
            }
            finished = true;
        }

        public override void Finish()
        {
            squad.Finish();
            Main.ObjectPool.Remove(this);
        }
    }

}
