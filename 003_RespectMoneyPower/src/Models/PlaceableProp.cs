using GTA;
using GTA.Math;
using System.Collections.Generic; // For storing original persistence states
using System.Linq; // For LINQ queries like Where, FirstOrDefault
using System; // For System.EventArgs
using BehavioursFramework;

namespace RespectMoneyPower.Models
{
    /// <summary>
    /// A see-through, non-colliding preview that follows the camera until the context control is
    /// pressed. It can attach into an unlocked vehicle's trunk.
    /// </summary>
    public class PlaceableProp : IProcessable
    {
        private readonly string helpText;

        public event EventHandler Placed;

        private Prop prop { get; set; }

        private GameTimer rotationTimer = new GameTimer();

        // To store original persistence states of entities we interact with
        private Dictionary<Entity, bool> originalPersistenceStates = new Dictionary<Entity, bool>();
        public static readonly Vector3 VehicleOffset = new Vector3(0f, 0.25f, 0.4f); // Offset for attaching to vehicle

        public PlaceableProp(Prop prop, string name)
        {
            prop.Opacity = 130;
            prop.IsPositionFrozen = true;
            prop.IsCollisionEnabled = false;
            prop.IsCollisionProof = true;
            prop.IsRecordingCollisions = false;
            this.prop = prop;

            helpText = $"Press ~INPUT_CONTEXT~ to place the {name}.\nUse ~INPUT_CELLPHONE_LEFT~ ~INPUT_CELLPHONE_RIGHT~ to rotate it.";

            Main.ObjectPool.Add(this);
        }

        public void Process()
        {
            // Disabled every frame while placing.
            Game.DisableControlThisFrame(GTA.Control.Talk);
            GTA.UI.Screen.ShowHelpTextThisFrame(helpText, false);

            // Rotates one degree per step, rate-limited by rotationTimer.
            if (!rotationTimer.IsWaiting)
            {
                if (Game.IsControlPressed(GTA.Control.CellphoneLeft))
                {
                    Rotate(1f);
                }
                else if (Game.IsControlPressed(GTA.Control.CellphoneRight))
                {
                    Rotate(-1f);
                }
            }

            // GetPlacementPosition will now handle condition for attaching to vehicle
            // and return Vector3.Zero if attached.
            Vector3 currentPosition = GetPlacementPosition(); 
            // Zero is the signal for attached. A real hit exactly at the origin would be treated
            // the same way.
            if (currentPosition != Vector3.Zero) // Only update position and entity state if not attached
            {
                 // Check and set entity persistence when the prop is moved to a new potential location
                CheckAndSetEntityPersistence(currentPosition);
                prop.Position = currentPosition;
            }
            // If currentPosition is Vector3.Zero (because we are/became attached),
            // GetPlacementPosition would have set the prop's relative position to the vehicle's neon_b.
            // No further explicit position setting is needed here for that case.

            if (Game.IsControlPressed(GTA.Control.Context))
            {
                FinishPlacement();
            }
        }

        private void Rotate(float direction)
        {
            Vector3 rot = prop.Rotation;
            rot.Z += direction;
            prop.Rotation = rot;
            rotationTimer.Wait(1);
        }

        /// <summary>
        /// Removed from the pool first so Process stops running. Then the prop becomes solid and
        /// borrowed persistence is restored.
        /// </summary>
        private void FinishPlacement()
        {
            Main.ObjectPool.Remove(this);

            prop.Opacity = 255;
            prop.IsCollisionEnabled = true;
            prop.IsCollisionProof = true;
            prop.IsRecordingCollisions = true;

            // Restore original persistence of all affected entities
            RestoreEntityPersistence();

            // Fire the Placed event
            Placed.Invoke(this, new EventArgs());
        }


        private Vector3 GetPlacementPosition()
        {
            Ped player = Game.Player.Character;
            Vector3 cameraPos = GameplayCamera.Position;
            // The aim ray reaches 5 units from the camera and ignores the player.
            Vector3 cameraRayEndPoint = cameraPos + GameplayCamera.Direction * 5f;

            RaycastResult ray = World.Raycast(cameraPos, cameraRayEndPoint, IntersectFlags.Everything, player);

            if (ray.DidHit)
            {
                Vehicle targetVehicle = ray.HitEntity as Vehicle;

                // Attaches only to unlocked vehicles that have a neon_b bone.
                if (targetVehicle != null && targetVehicle.LockStatus == VehicleLockStatus.Unlocked && targetVehicle.Bones["neon_b"] != null)
                {
                    // If there was a previously opened vehicle trunk that is now different from the target, close it.
                    if (vehicleWithOpenTrunk != null && vehicleWithOpenTrunk != targetVehicle)
                    {
                        CloseOpenedVehicleTrunk();
                    }

                    VehicleDoor trunk = targetVehicle.Doors[VehicleDoorIndex.Trunk];

                    if (!trunk.IsOpen && !trunk.IsBroken) // Open only if not already open and not broken
                    {
                        trunk.Open(false, false);
                        vehicleWithOpenTrunk = targetVehicle; // Store this vehicle
                    }

                    // Ensure prop is attached or attempt to attach
                    if (!prop.IsAttachedTo(targetVehicle))
                    {
                        prop.AttachTo(targetVehicle.Bones["neon_b"], VehicleOffset, Vector3.Zero);
                    }
                    return Vector3.Zero; // Signal that we are letting AttachTo handle transform
                }
                else
                {
                    // Raycast did not hit the target vehicle (or no vehicle at all).
                    // If the prop was attached and is now being held in mid-air:
                    if (prop.IsAttached())
                    {
                        prop.Detach();
                        CloseOpenedVehicleTrunk(); // Close trunk after detaching
                    }
                    // Return the primary hit position for general placement or if detached.
                    return ray.HitPosition;
                }
            }
            else // Raycast did not hit anything
            {
                // With no hit, the prop sits at the ray's end, dropped to ground height.
                Vector3 farPosition = cameraRayEndPoint;
                farPosition.Z = World.GetGroundHeight(farPosition);
                return farPosition;
            }
        }

        /// <summary>
        /// Keeps entities within 5 units persistent while the preview is near them. Their original
        /// state is restored once they leave range.
        /// </summary>
        private void CheckAndSetEntityPersistence(Vector3 position)
        {
            // Get entities near the prop's current position
            var nearbyEntities = World.GetNearbyEntities(position, 5f)
                                        .Where(e => 
                                            e.EntityType != EntityType.Prop);

            // Iterate and set persistence for new entities, store original state if not already stored
            foreach (var entity in nearbyEntities)
            {
                // Only the first seen state is stored, so repeated frames don't overwrite the
                // original.
                if (!originalPersistenceStates.ContainsKey(entity))
                {
                    originalPersistenceStates[entity] = entity.IsPersistent; // Store original state
                }

                if (!entity.IsPersistent)
                {
                    Ped ped = entity as Ped;
                    if (ped != null)
                    {
                        // For peds, persistence is set without clearing their current task.
                        ped.SetIsPersistentNoClearTask(true);
                    }
                    else
                    {
                        entity.IsPersistent = true;
                    }
                }
            }

            // Check entities whose persistence is currently managed by us
            // If they are no longer in the nearby set, restore their original persistence state
            var restoredEntities = new List<Entity>();
            foreach (var entry in originalPersistenceStates)
            {
                if (!nearbyEntities.Contains(entry.Key))
                {
                    entry.Key.IsPersistent = entry.Value; // Restore to original
                    restoredEntities.Add(entry.Key);
                }
            }

            // Remove entities whose persistence has been restored from the tracking dictionary
            foreach (var entity in restoredEntities)
            {
                originalPersistenceStates.Remove(entity);
            }
        }

        private void RestoreEntityPersistence()
        {
            foreach (var entry in originalPersistenceStates)
            {
                entry.Key.IsPersistent = entry.Value; // Restore to original
            }
            originalPersistenceStates.Clear();
        }

        private Vehicle vehicleWithOpenTrunk = null; // Field to store vehicle with opened trunk

        /// <summary>
        /// Closes the trunk but keeps the vehicle reference.
        /// </summary>
        private void CloseOpenedVehicleTrunk()
        {
            if (vehicleWithOpenTrunk != null)
            {
                VehicleDoor trunk = vehicleWithOpenTrunk.Doors[VehicleDoorIndex.Trunk];
                if (trunk.IsOpen)
                {
                    trunk.Close(false);
                }
            }
        }
    }
}
