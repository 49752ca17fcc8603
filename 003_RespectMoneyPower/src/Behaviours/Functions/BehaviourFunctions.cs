/*
 * Provides two helpers for ped behaviours. CameraFunction runs one scripted camera that frames a
 * ped from beside the player. PedRouteFollower builds a sidewalk-snapped route for a ped and
 * passes it to the game's point-route task. CameraFunction keeps the camera it last activated or
 * switched to, so Activated and Clear always refer to the camera in use. PedRouteFollower needs
 * Ped set before SetRouteToPosition, which fills the route that FollowRoute and CheckArrival then
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using BehavioursFramework;
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Logic;
using static RespectMoneyPower.Main;


namespace RespectMoneyPower.Behaviours.Functions
{
    internal class CameraFunction
    {
        private Camera camera { get; set; }
        /// <summary>
        /// False until a camera has been set.
        /// </summary>
        public bool Activated => camera?.IsActive ?? false;

        public void Activate(Camera cam)
        {
            camera = cam;
            camera.IsActive = true;
            var interp = Main.IsFirstPersonView == false;
            // Hands rendering to script cameras. It eases over 2000 ms, except in first-person
            // view, where interp is false and the switch is immediate.
            Function.Call(Hash.RENDER_SCRIPT_CAMS, true, interp, 2000, true, false);
        }

        private void ActivateCam(Ped ped, Vector3 cameraPos, float sideView)
        {
            var player = Game.Player.Character;
            // The aim point is the ped's head moved sideView units along the ped's right vector (a
            // negative value moves it left), then lowered 0.25.
            var destFocus = ped.Bones[Bone.IK_Head].Position + ped.RightVector * sideView - new Vector3(0f, 0f, 0.25f);
            camera = World.CreateCamera(cameraPos, new Vector3(0f, 0f, player.Heading + 30f), 35f);
            camera.PointAt(destFocus);
            camera.Shake(CameraShake.Hand, 0.3f);
            camera.IsActive = true;
            var interp = IsFirstPersonView == false;
            Function.Call(Hash.RENDER_SCRIPT_CAMS, true, interp, 2000, true, false);
        }

        public void ActivateMissionCam(Ped ped)
        {
            var player = Game.Player.Character;
            // The camera sits at the player's left, 1.25 behind and 0.6 up. The -0.5 side view
            // aims half a unit to the ped's left of its head.
            var cameraPos = player.LeftPosition - Game.Player.Character.ForwardVector * 1.25f + new Vector3(0f, 0f, 0.6f);
            ActivateCam(ped, cameraPos, -0.5f);
        }
        public void ActivateSellCam(Ped ped)
        {
            var player = Game.Player.Character;
            // The camera sits at the player's right plus 0.3 more, 1 behind and 0.6 up. The 0.2
            // side view aims slightly to the ped's right.
            var cameraPos = player.RightPosition + Game.Player.Character.RightVector * 0.3f - Game.Player.Character.ForwardVector * 1f + new Vector3(0f, 0f, 0.6f);
            ActivateCam(ped, cameraPos, 0.2f);
        }

        public void ChangePerspective(Camera cam)
        {
            // Blends to the new camera over 750 ms and then tracks it, so a later Clear deletes
            // the camera now in use rather than the old one.
            camera.InterpTo(cam, 750, 1, 1);
            camera = cam;
        }

        public void Clear()
        {
            // Returns to the gameplay camera with a 2000 ms ease and resets the timecycle
            // modifier, even when no camera was ever set.
            Function.Call(Hash.RENDER_SCRIPT_CAMS, false, true, 2000, true, false);
            Function.Call(Hash.SET_TRANSITION_TIMECYCLE_MODIFIER, "default", 1.0f);
            if (camera != null)
            {
                camera.IsActive = false;
                camera.Delete();
            }
        }
    }

    public class PedRouteFollower
    {
        public Ped Ped { get; set; }
        private List<Vector3> routePoints { get; set; }

        public PedRouteFollower()
        {
            routePoints = new List<Vector3>();
        }

        /// <summary>
        /// Builds waypoints in 25-unit hops snapped to sidewalk. Example: with the destination 60
        /// away, the route gets the start point, a sidewalk point about 35 away, then one about 10
        /// away. The loop then ends and the destination is appended, returning true. Under 25 units
        /// the route is just the destination. If the first hop gets nowhere closer, the route is
        /// cleared and false returned. If a later hop stalls, the route ends at the last sidewalk
        /// point without the destination and still returns true.
        /// </summary>
        public bool SetRouteToPosition(Vector3 destination)
        {
            float spacing = 25f;
            routePoints.Clear();
            Vector3 currentPosition = Ped.Position;
            bool valid = false;

            if(Vector3.Distance(currentPosition, destination) < spacing)
            {
                routePoints.Add(destination);
                return true;
            }
            else
            {
                routePoints.Add(currentPosition);

                while (Vector3.Distance(currentPosition, destination) > spacing)
                {
                    Vector3 direction = (destination - currentPosition).Normalized;

                    Vector3 nextPosition = currentPosition + direction * spacing;
                    Vector3 closestSidewalk = World.GetNextPositionOnSidewalk(nextPosition);

                    // The code treats Vector3.Zero as no sidewalk found, and retries with a half
                    // hop of 12.5 units.
                    if (closestSidewalk == Vector3.Zero)
                    {
                        nextPosition = currentPosition + direction * (spacing / 2);
                        closestSidewalk = World.GetNextPositionOnSidewalk(nextPosition);
                    }

                    // Stops when no sidewalk point is found or the search brings the route no
                    // closer to the destination (the current spot or an earlier one), which would
                    // otherwise loop forever.
                    if (closestSidewalk != Vector3.Zero && Vector3.Distance(closestSidewalk, destination) < Vector3.Distance(currentPosition, destination))
                    {
                        routePoints.Add(closestSidewalk);
                        currentPosition = closestSidewalk;
                        valid = true;
                    }
                    else
                    {
                        break;
                    }
                }

                if (Vector3.Distance(currentPosition, destination) <= spacing && valid)                
                {
                    routePoints.Add(destination);
                }
                else if(valid == false)
                {
                    routePoints.Clear();
                }
                return valid;
            }
            
        }

        public void FollowRoute()
        {
            // An empty route, as left by a failed SetRouteToPosition, issues no task.
            if (routePoints.Count > 0)
            {
                Ped.Task.FollowPointRoute(routePoints.ToArray());
            }
        }

        public bool CheckArrival()
        {
            // Arrival means being within 2.5 units of the last waypoint. The route must be
            // non-empty here.
            if (Vector3.Distance(Ped.Position, routePoints[routePoints.Count - 1]) < 2.5f)
            {
                return true;
            }
            return false;
        }
    }
}
