/*
 * Spawns a deal scene at a fixed spot: a gang SUV with two dealers aboard and a portable drug
 * package pickup placed just behind it. The constructor builds everything and calls Start, which
 * reports success without further work. Play is a phase machine. Phase 0 sends the dealers out and
 * opens the trunk. Phase 1 waits for the pickup to disappear, then closes the trunk, puts the
 * dealers back in and plays a pickup sound.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Behaviours;
using GTA.UI;
using RespectMoneyPower.Models;
using System.Collections.Generic;

namespace RespectMoneyPower.Events
{
    public class DrugDeal : Event
    {
        public readonly Gang CustomerGang;
        public readonly Gang SupplierGang;
        public readonly Vehicle DrugVehicle;

        private Vehicle Vehicle;
        private Ped[] Dealers;
        private List<Ped> Buyers;
        private Prop Package;
        private Pickup Pickup;


        public DrugDeal()
        {
            var spawnPosition = new Vector3(-183, -1285, 30);
            var spawnheading = 0;
            this.Vehicle = World.CreateVehicle(VehicleHash.Baller, spawnPosition, spawnheading);
            var dealercount = 2;
            this.Dealers = new Ped[dealercount];
            var packageOffset = new Vector3(0.00f, -2.00f, -0.14f);

            for (int i = 0; i < dealercount; i++)
            {
                // Casting i - 1 gives seat -1 (driver) for i = 0 and seat 0 (front passenger) for
                // i = 1.
                var seat = (VehicleSeat)(i - 1);
                this.Dealers[i] = this.Vehicle.CreatePedOnSeat(seat, Main.Gangs[2].RandomModel);
            }

            // The prop is created at the origin and attached to the vehicle only to get the world
            // position and rotation of the offset behind it; once the pickup exists there, the
            // prop is deleted.
            this.Package = World.CreateProp("prop_drug_package", Vector3.Zero, true, true);
            this.Package.AttachTo(this.Vehicle, packageOffset);

            this.Pickup = World.CreatePickup(PickupType.PortablePackage, Package.Position, Package.Rotation, "prop_drug_package");
            // delete prop
            this.Package.Delete();

            Start();
        }

        public override void Update()
        {
            switch (this.Phase)
            {
                case 0:
                    break;
            }
        }
        private void Play()
        {
            switch (this.Phase)
            {
                case 0:
                    foreach (Ped Dealer in Dealers)
                    {
                        Dealer.Task.LeaveVehicle();
                    }
                    this.Phase++;
                    this.Vehicle.Doors[VehicleDoorIndex.Trunk].Open();
                    break;
                case 1:
                    // Phase 1 repeats on each call until the pickup no longer exists.
                    if (!Pickup.ObjectExists())
                    {
                        this.Vehicle.Doors[VehicleDoorIndex.Trunk].Close();
                        foreach (Ped Dealer in Dealers)
                        {
                            Dealer.Task.EnterVehicle(this.Vehicle);
                        }
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PICK_UP", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                        this.Phase++;
                    }
                    break;
            }
        }
        protected override bool Start() { return true; }
        public override void Finish() { }
    }
}
