/*
 * Runs a ride mission in which the player drives a crew member to a destination. The constructor
 * stores the member and destination and calls Start immediately, so the notification, sound and
 * subtitle fire as soon as the mission is created. Update is polled and does nothing unless the
 * player sits in a vehicle that has passenger seats. Pickup is detected once, and it then creates
 * the route blip. Drop-off grants respect, releases the member and calls Finish, which deletes the
 * blip and sets Completed.
 */
using System.Windows.Forms;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using Screen = GTA.UI.Screen;

namespace RespectMoneyPower.Missions
{
    public class Lift : Mission
    {
        private const float RespectGain = 0.01f;
        private const float DropOffDistance = 10f;
        /// <summary>
        /// The null test short-circuits, so PassengerCapacity is read only when a vehicle exists.
        /// </summary>
        public bool HasVehicle => Player.CurrentVehicle != null && Player.CurrentVehicle.PassengerCapacity > 0;

        private Ped Ped => member.Ped;
        private CrewMember member { get; set; }
        private Blip Blip { get; set; }

        public Vector3 Destination { get; set; }
        /// <summary>
        /// The distance is measured from the member, not from the player, and must be strictly
        /// under 10 units.
        /// </summary>
        public bool CanDropOff => Ped.Position.DistanceTo(Destination) < DropOffDistance;
        public override Ped MissionPed => Ped;

        private bool memberPickedUp = false;
        public bool Accepted = false;
        public bool Declined = false;

        private static string HelpText = "Your member needs a lift. Press ~INPUT_CONTEXT~ to accept or ~INPUT_CONTEXT_SECONDARY~ to reject their request.";

        public Lift(CrewMember member, Vector3 destination) : base(MissionType.Lift)
        {
            this.member = member;
            Destination = destination;
            Title = "Crew Lift Needed";
            Description = $"{this.member.Name} needs a lift. Drive them to the specified location.";

            // Start runs from the constructor, so the ride request is announced on construction.
            Start();
        }

        public override void Start()
        {
            string message = Main.GenerateDialogue("Lift", Main.PlayerGang.Ethnicity);
            Main.IconNotification(member.Texture, "~bold~Ride Request~bold~", member.Name, message, false, false);

            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CHALLENGE_UNLOCKED", "HUD_AWARDS", true);
            Screen.ShowSubtitle($"Go to ~b~{member.Name}~w~.", 10000);
            // Resetting the flag makes Update start again at the pickup stage.
            memberPickedUp = false;
        }

        public override void Update()
        {
            if (HasVehicle)
            {
                if (!memberPickedUp)
                {
                    CheckForPickup();
                }

                // Drop-off is checked even before pickup. A member already within range of the
                // destination finishes the mission without a blip having been made, and Finish
                // handles that null blip.
                CheckForDropOff();
            }
        }

        public override void Finish()
        {
            // Clean up resources
            if (Blip != null)
            {
                Blip.Delete();
            }

            Completed = true;
        }

        private void CheckForPickup()
        {
            // The member counts as picked up only once seated in the player's current vehicle, not
            // in any vehicle.
            if(Ped.IsInVehicle(Player.CurrentVehicle))
            {
                memberPickedUp = true;
                var destinationStreet = World.GetStreetName(Destination);
                Screen.ShowSubtitle($"Drive {member.Name} to ~y~{destinationStreet}~w~.", 10000);

                // The blip is kept here so that Finish can delete it, and it is also added to the
                // shared Main.Blips list.
                Blip = World.CreateBlip(Destination);
                Main.Blips.Add(Blip);
                Blip.ShowRoute = true;
            }
        }

        private void CheckForDropOff()
        {
            // If the player is on foot, the short-circuit skips reading CurrentVehicle.IsStopped.
            if (CanDropOff && (!Player.IsInVehicle() || Player.CurrentVehicle.IsStopped))
            {
                member.Stats.Respect += RespectGain;
                Ped.PlayAmbientSpeech("GENERIC_THANKS", SpeechModifier.Force);
                Main.PlayerCrew.RemoveFromGroup(Ped);
                // The leave-vehicle task is issued only while the member is still seated.
                if (Ped.IsInVehicle())
                {
                    Ped.Task.LeaveVehicle();
                }

                Finish();
            }
        }

        public override void Accept()
        {
        }

        public override void Decline()
        {
        }
    }
}
