/*
 * Models a cash stash, a bag prop holding an Inventory, that moves through states: Collectable
 * (spawned at a fixed point and picked up on approach), Carrying (worn by the player), Placing
 * (handed to PlaceableProp), Default (on the ground) and InVehicle (attached to a vehicle and
 * opened at its boot). The constructor and Load add the stash to Main.ObjectPool, whose per-frame
 * Process drives prompts, menus, sounds and pickup for the current State. Save copies live
 * positions into serializable fields, and Initialize later rebuilds the prop, blip and vehicle
 * from them. VehicleData is the saved snapshot of a vehicle that lets a loaded stash find its
 * vehicle again or respawn a matching one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.UI;
using GTA.Native;
using BehavioursFramework;

namespace RespectMoneyPower.Models
{
    /// <summary>
    /// Fields marked NonSerialized hold game entities and per-session UI flags; Initialize rebuilds
    /// the entities from the serialized State, positionData and vehicleData.
    /// </summary>
    [Serializable]
    public class Stash : IProcessable, ILoadable
    {
        /// <summary>
        /// Set when the stash is placed on a vehicle or restored into one; Process only offers the
        /// trunk prompt while this vehicle still exists.
        /// </summary>
        [NonSerialized]
        public Vehicle Vehicle;
        /// <summary>
        /// Snapshot used by Initialize to find or respawn the vehicle, refreshed by Save while the
        /// stash is InVehicle.
        /// </summary>
        private VehicleData vehicleData;

        [NonSerialized]
        private Blip blip;

        /// <summary>
        /// Metres, compared with World.GetDistance for automatic pickup, the on-foot prompt and the
        /// prompt at the vehicle's boot bone.
        /// </summary>
        private const float InteractionDistance = 1.75f;
        /// <summary>
        /// Set by OnOpening and cleared by Process once the stash submenus close, so each opening
        /// plays one open sound and one close sound.
        /// </summary>
        [NonSerialized]
        private bool opened;
        /// <summary>
        /// True from the moment the trunk is opened for the menu; Process closes the trunk on the
        /// first frame the stash menu is hidden.
        /// </summary>
        [NonSerialized]
        private bool trunkOpened;

        /// <summary>
        /// Process reads this prop's position in the Default and Collectable states, so it has to
        /// exist in both.
        /// </summary>
        [NonSerialized]
        public Prop Prop;

        private const string StashModel = "ba_prop_battle_bag_01a";

        public Inventory Inventory { get; private set; }
        /// <summary>
        /// A default PositionData means the stash was never placed, and the getter then gives
        /// Vector3.Zero instead of converting it.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                // Checking if the position data has been initialized
                // If initialized, convert to Vector3, otherwise return Vector3.Zero
                return (!positionData.Equals(default(PositionData))) ? positionData.ToVector3() : Vector3.Zero;
            }
        }
        /// <summary>
        /// Cash is stored only in the Inventory; this property just forwards to Inventory.Money.
        /// </summary>
        public int Cash
        {
            get { return Inventory.Money; }
            set { Inventory.Money = value; } 
        }
        private static Random rand => Main.Random;

        /// <summary>
        /// Written by OnPlaced for ground placement and by Save for any placed state; Initialize
        /// reads it to restore Default and InVehicle stashes.
        /// </summary>
        private PositionData positionData { get; set; }
        // Indicator whether this is newly bought stash or not
        public StashState State { get; private set; }

        /// <summary>
        /// A newly constructed stash starts Collectable and joins the object pool at once, so
        /// Process begins checking for pickup on the next frame.
        /// </summary>
        public Stash()
        {
            Inventory = new Inventory(null) { };
            Main.ObjectPool.Add(this);
            State = StashState.Collectable;
        }
        /// <summary>
        /// Rebuilds the runtime objects for the saved State. A Placing stash gets nothing here, and
        /// an InVehicle stash without vehicleData is left without a prop.
        /// </summary>
        public void Initialize()
        {
            // Spawning collectable stashes in unit apartment
            // Spawning position was determined after creating positioning system,
            // so it works fine
            if (State == StashState.Collectable)
            {
                // Fixed pickup point for collectable stashes; Spawn uses heading 0 here.
                Vector3 interactionPosition = new Vector3(-26.0103f, -1423.825f, 30.6428f);
                Spawn(interactionPosition);
            }
            // Stash has been bought and placed
            else if (State == StashState.Default)
            {
                var pos = positionData.ToVector3();
                if (pos != Vector3.Zero)
                {
                    // The saved heading is applied, and the blip is added only after Spawn because
                    // AddBlip attaches it to Prop.
                    Spawn(pos, positionData.Heading);
                    AddBlip();
                }
                else
                {
                    // A Default stash must have a saved position; a zero position stops
                    // initialization with an exception.
                    throw new ArgumentNullException("positionData", "Position data cannot be null.");
                }
            }
            // When the player selected carrying option from his inventory
            else if (State == StashState.Carrying)
            {
                // Carrying has no prop; the bag is shown by setting the player's Special3
                // component to index 1, and StartPlacement sets it back to 0.
                Game.Player.Character.Style[PedComponentType.Special3].Index = 1;
            }
            else if (State == StashState.InVehicle)
            {
                if (vehicleData != null)
                {
                    // First looks for a live vehicle with the same model and either the same
                    // handle or the same plate; if none is found, a copy is spawned from the
                    // snapshot and made persistent.
                    Vehicle = vehicleData.FindVehicle() ?? vehicleData.SpawnVehicle();
                    Vehicle.IsPersistent = true;

                    // The prop is created at the saved position and then attached to the neon_b
                    // bone with PlaceableProp's vehicle offset, so its final place follows the
                    // vehicle rather than positionData.
                    Prop = World.CreateProp(StashModel, positionData.ToVector3(), false, false);
                    Prop.AttachTo(Vehicle.Bones["neon_b"], PlaceableProp.VehicleOffset);
                    AddBlip();
                }
            }
        }
        /// <summary>
        /// Called every frame through the object pool; only the branch for the current State runs,
        /// and the open/close sound check at the end runs in every state.
        /// </summary>
        public void Process()
        {
            if (State == StashState.Default)
            {
                // Player position
                Vector3 playerPos = Game.Player.Character.Position;

                // Checking if player is within interaction distance
                if (!UI.IsStashMenuVisible && World.GetDistance(playerPos, Prop.Position) < InteractionDistance)
                {
                    // DisableControlThisFrame lasts a single frame, so it is repeated on each
                    // frame the player stays in range and the prompt is shown.
                    Game.DisableControlThisFrame(GTA.Control.Talk);
                    Screen.ShowHelpTextThisFrame("Press ~INPUT_CONTEXT~ to open your stash.", true);
                    if (Game.IsControlJustPressed(GTA.Control.Context))
                    {
                        UI.StashMenu.Visible = true;
                    }
                }
            }
            else if (State == StashState.InVehicle && Vehicle != null && Vehicle.Exists())
            {
                // This whole block runs only while the stash menu is hidden, so an open trunk is
                // shut first and the prompt can then reappear if the player is still close.
                if (!UI.IsStashMenuVisible)
                {
                    //Preventing exploiting system, firstly close car boot
                    if (trunkOpened) CloseTrunk();

                    var player = Game.Player.Character;
                    if (!UI.MenuVisible && !player.IsInVehicle())
                    {
                        Vector3 playerPos = player.Position;
                        // Distance is measured to the vehicle's boot bone rather than to the prop,
                        // which sits on neon_b.
                        if (World.GetDistance(playerPos, Vehicle.Bones["boot"].Position) < InteractionDistance)
                        {
                            Game.DisableControlThisFrame(GTA.Control.Talk);
                            Screen.ShowHelpTextThisFrame("Press ~INPUT_CONTEXT~ to open your stash in the trunk.", true);
                            if (Game.IsControlJustPressed(GTA.Control.Context))
                            {
                                // The trunk flag is set together with showing the menu, so the
                                // next frame with the menu hidden closes the trunk again.
                                Vehicle.Doors[VehicleDoorIndex.Trunk].Open(loose: false, instantly: false);
                                UI.StashMenu.Visible = true;
                                trunkOpened = true;
                            }
                        }
                    }
                }
            }
            else if (State == StashState.Collectable)
            {
                Vector3 playerPos = Game.Player.Character.Position;
                // Collectable stashes need no key press: being within range on any frame plays the
                // sound and picks the stash up.
                if (World.GetDistance(playerPos, Prop.Position) < InteractionDistance)
                {
                    Audio.PlaySoundFrontend("PICK_UP", "HUD_FRONTEND_DEFAULT_SOUNDSET");
                    PickUp();
                }
            }

            if (opened)
            {
                // Checking if previously opened stash is not opened anymore.
                if (!UI.AreStashSubmenusVisible)
                {
                    Main.AudioPlayer.PlayAudio(@"scripts/RespectMoneyPower/audio/bag_close.mp3");
                    opened = false;
                }
            }
        }
        // Function call starts from UI
        public void StartPlacement()
        {
            // Entered from the UI. It clears the carried bag look, removes any existing prop and
            // blip, and creates a fresh prop in front of the player for PlaceableProp to position.
            // State stays Placing, and Process does nothing for this stash, until OnPlaced runs.
            if (State == StashState.Carrying)
            {
                var player = Game.Player.Character;
                player.Style[PedComponentType.Special3].Index = 0;
            }
            if (Prop != null && Prop.Exists())
            {
                RemoveBlip();
                Prop.Delete();
            }
            Prop = World.CreateProp(StashModel, Game.Player.Character.FrontPosition, false, true);
            var instance = new PlaceableProp(Prop, "stash");
            instance.Placed += OnPlaced;

            State = StashState.Placing;
        }
        /// <summary>
        /// Reached from Process for collectable stashes; it also handles placed stashes by deleting
        /// the prop and its blip, and closes the trunk when the stash was in a vehicle.
        /// </summary>
        public void PickUp()
        {
            Prop?.Delete();

            var player = Game.Player.Character;
            player.Style[PedComponentType.Special3].Index = 1;
            RemoveBlip();
            // Closing trunk if exploit
            if (State == StashState.InVehicle)
            {
                CloseTrunk();
            }
            // Random.Next's upper bound is exclusive, so this gives 1 or 2 and plays
            // bag_pick_up_01 or bag_pick_up_02.
            int pickUpIndex = rand.Next(1, 3);
            Main.AudioPlayer.PlayAudio($@"scripts/RespectMoneyPower/audio/bag_pick_up_0{pickUpIndex}.wav");
            GameplayCamera.Shake(CameraShake.Jolt, 0.2f);
            State = StashState.Carrying;
        }
        /// <summary>
        /// The flag is cleared even when no vehicle is set, so Process stops calling this.
        /// </summary>
        private void CloseTrunk()
        {
            Vehicle?.Doors[VehicleDoorIndex.Trunk].Close(false);
            trunkOpened = false;
        }
        /// <summary>
        /// Requires Prop to exist; the blip is also added to Main.Blips.
        /// </summary>
        private void AddBlip()
        {
            blip = Prop.AddBlip();
            blip.Sprite = (BlipSprite)850;
            blip.Name = "Stash";
            blip.Scale = 0.95f;
            Main.Blips.Add(blip);
        }
        private void RemoveBlip()
        {
            if (blip != null)
            {
                Main.Blips.Remove(blip);
                blip.Delete();
            }
        }
        /// <summary>
        /// Retries once per frame, yielding the script, until CreateProp returns a prop, so the
        /// caller waits while the model is unavailable; the prop is then made permanent and turned
        /// to the given heading.
        /// </summary>
        private void Spawn(Vector3 position, float heading = 0)
        {
            do
            {
                Prop = World.CreateProp(StashModel, position, false, false);
                Script.Yield();
            } while (Prop == null);

            Prop.PopulationType = EntityPopulationType.Permanent;
            Prop.Heading = heading;
        }
        /// <summary>
        /// Event handler for the stash opening; the opened flag keeps repeated events from
        /// replaying the sound until Process sees the submenus close.
        /// </summary>
        public void OnOpening(object sender, EventArgs e)
        {
            if (!opened)
            {
                Main.AudioPlayer.PlayAudio(@"scripts/RespectMoneyPower/audio/bag_open.mp3");
                opened = true;
            }
        }
        /// <summary>
        /// Callback from PlaceableProp. A prop attached to a vehicle makes the stash InVehicle; a
        /// free-standing prop stores its position and makes it Default. If the prop is attached to
        /// something that is not a vehicle, State stays Placing, but the blip, sound and shake
        /// still happen.
        /// </summary>
        public void OnPlaced(object sender, EventArgs e)
        {
            if (Prop.IsAttached())
            {
                if (Prop.AttachedEntity is Vehicle vehicle)
                {
                    Vehicle = vehicle;
                    Vehicle.IsPersistent = true;
                    vehicleData = new VehicleData(vehicle);
                    Vehicle.Doors[VehicleDoorIndex.Trunk].Close(false);
                    vehicleData = new VehicleData(vehicle);
                    State = StashState.InVehicle;
                }
            }
            else
            {
                positionData = new PositionData(Prop.Position, Prop.Heading);
                State = StashState.Default;
            }

            AddBlip();
            // Exclusive upper bound again: 1 or 2, picking bag_drop_01 or bag_drop_02.
            int dropIndex = rand.Next(1, 3);
            Main.AudioPlayer.PlayAudio($@"scripts/RespectMoneyPower/audio/bag_drop_0{dropIndex}.mp3");
            GameplayCamera.Shake(CameraShake.SmallExplosion, 0.025f);
        }
        /// <summary>
        /// Restores the inventory and adds the stash to the object pool again, so a loaded stash is
        /// processed like a new one; Initialize is still needed to rebuild its entities.
        /// </summary>
        public void Load()
        {
            Inventory.Load();
            Main.ObjectPool.Add(this);
        }
        /// <summary>
        /// Copies live entity state into the serialized fields before saving; Collectable and
        /// Carrying stashes keep their previous positionData.
        /// </summary>
        public void Save()
        {
            // Storing prop position if it was placed somewhere
            if (State != StashState.Collectable && State != StashState.Carrying && Prop != null)
            {
                // This also covers Placing and InVehicle, so an InVehicle stash saves its attached
                // prop's world position too.
                positionData = new PositionData(Prop.Position, Prop.Heading);
            }
            if (State == StashState.InVehicle && Vehicle != null)
            {
                vehicleData.Update(Vehicle);
            }
        }
    }

    /// <summary>
    /// Serializable snapshot of a vehicle: model hash, plate, colours as ints, one index per mod
    /// type, health and position with heading.
    /// </summary>
    [Serializable]
    public class VehicleData
    {
        public PositionData PositionData { get; set; }
        public Vector3 Position => PositionData.ToVector3();
        public float Heading => PositionData.Heading;
        public int Handle { get; set; }
        public int ModelHash { get; set; }
        public string LicensePlate { get; set; }
        public int PrimaryColor { get; set; }
        public int SecondaryColor { get; set; }
        public int PearlescentColor { get; set; }
        public int RimColor { get; set; }
        public int TrimColor { get; set; }
        public List<int> ModCollection { get; set; }
        public int Health { get; set; }

        /// <summary>
        /// The model hash is taken only at construction; Update refreshes everything else.
        /// </summary>
        public VehicleData(Vehicle vehicle)
        {
            ModelHash = vehicle.Model.Hash;
            Update(vehicle);
        }
        public void Update(Vehicle vehicle)
        {
            if (vehicle != null)
            {
                PositionData = new PositionData(vehicle.Position, vehicle.Heading);
                LicensePlate = vehicle.Mods.LicensePlate;
                PrimaryColor = (int)vehicle.Mods.PrimaryColor;
                SecondaryColor = (int)vehicle.Mods.SecondaryColor;
                PearlescentColor = (int)vehicle.Mods.PearlescentColor;
                RimColor = (int)vehicle.Mods.RimColor;
                TrimColor = (int)vehicle.Mods.TrimColor;

                // Entry i of ModCollection holds the index of mod type (VehicleModType)i, and
                // SpawnVehicle reads it back in the same order.
                Array modTypes = Enum.GetValues(typeof(VehicleModType));
                ModCollection = new List<int>();

                for (int i = 0; i < modTypes.Length; i++)
                {
                    ModCollection.Add(vehicle.Mods[(VehicleModType)i].Index);
                }
                Health = vehicle.Health;
            }
        }
        /// <summary>
        /// Without an argument the vehicle is spawned at the saved position; it always uses the
        /// saved heading.
        /// </summary>
        public Vehicle SpawnVehicle(Vector3 position = default)
        {
            if (position == default)
            {
                position = Position;
            }
            Vehicle vehicle;
            // Retries once per frame until CreateVehicle returns a vehicle.
            do
            {
                // Retries once per frame until the model is available; an invalid saved hash would
                // keep it waiting forever.
                vehicle = World.CreateVehicle(ModelHash, position, Heading);
                Script.Yield();
            } while (vehicle == null);

            // The mod kit is installed before any mod index is set.
            vehicle.Mods.InstallModKit();

            vehicle.Mods.LicensePlate = LicensePlate;
            vehicle.Mods.PrimaryColor = (VehicleColor)PrimaryColor;
            vehicle.Mods.SecondaryColor = (VehicleColor)SecondaryColor;
            vehicle.Mods.PearlescentColor = (VehicleColor)PearlescentColor;
            vehicle.Mods.RimColor = (VehicleColor)RimColor;
            vehicle.Mods.TrimColor = (VehicleColor)TrimColor;

            for (int i = 0; i < ModCollection.Count; i++)
            {
                // Entries equal to -1 are skipped, leaving that mod type as the spawned vehicle
                // has it.
                if (ModCollection[i] != -1)
                    vehicle.Mods[(VehicleModType)i].Index = ModCollection[i];
            }
            vehicle.Health = Health;

            return vehicle;
        }
        /// <summary>
        /// Scans every vehicle in the world and returns the first one with the same model hash and
        /// either the stored handle or the stored plate, or null when none matches.
        /// </summary>
        public Vehicle FindVehicle()
        {
            Vehicle[] allVehicles = World.GetAllVehicles();

            foreach(var veh in allVehicles)
            {
                if(
                    veh.Model.Hash == ModelHash && 
                        (
                            veh.Handle == Handle || veh.Mods.LicensePlate == LicensePlate
                        )
                    )
                {
                    return veh;
                }
            }
            return null;
        }
    }
}
