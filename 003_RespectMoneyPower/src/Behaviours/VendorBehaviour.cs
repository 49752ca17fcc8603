/*
 * Runs a drug vendor ped's trade loop. While idle, the ped stays in a street scenario until the
 * player comes within 3 units and presses the context key. Then the player and vendor face each
 * other, the buy and sell menus refresh from the vendor's inventory, and one of two scripted
 * cameras frames the vendor. Right and left swap between the menus and their cameras until both
 * close. Then the cameras are removed and Phase returns to 0. A static PoliceBust event,
 * subscribed only during a trade, makes the vendor flee and ends the behaviour.
 */
using System;
using System.Drawing;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using RespectMoneyPower.Behaviours.Functions;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using RespectMoneyPower.Triggers;
using static RespectMoneyPower.UI;
using static RespectMoneyPower.Main;

namespace RespectMoneyPower.Behaviours
{
    public class VendorBehaviour : PedBehaviour
    {
        private DrugVendor member;
        /// <summary>
        /// Reads and writes the DrugVendor's ped, so the behaviour always acts on the vendor's
        /// current ped.
        /// </summary>
        public override Ped Ped { get => member.Ped; set => member.Ped = value; }
        private (Camera, Camera) perspective;
        /// <summary>
        /// Static, so raising it reaches every vendor subscribed in an open trade.
        /// </summary>
        public static EventHandler PoliceBust { get; set; }
        public Vector3 Position => member.Position;
        public override bool Terminate => member.IsDead;
        private CameraFunction camera = new CameraFunction();
        public VendorBehaviour(DrugVendor member)
        {
            this.member = member;
        }

        public override void Update()
        {
            switch (Phase)
            {
                case 0:
                    if (member.IsSpawned)
                    {
                        // A vendor already robbed stops its tasks and ends the behaviour instead
                        // of trading.
                        if (RobberyTrigger.RobbedPeds.Contains(Ped))
                        {
                            ClearTasksImmediately();
                            Finish();
                            break;
                        }
                        WaitForInteraction();
                    }
                    break;

                case 1:
                    Player.Task.ClearAll();
                    Player.Task.TurnTo(Ped);
                    Ped.Task.LookAt(Player);
                    Ped.PlayAmbientSpeech("GENERIC_HI");

                    var inventory = member.Inventory;
                    var color = member.Gang.Color;
                    // Both menus show the same inventory in the gang's colour.
                    BuyMenu.Refresh(inventory, color);
                    SellMenu.Refresh(inventory, color);

                    CreateCameras();
                    camera.Activate(perspective.Item1);

                    var viewMode = Function.Call<int>(Hash.GET_FOLLOW_PED_CAM_VIEW_MODE);
                    // Adds a one-second pause in any view mode other than 4 before the menus open.
                    if (viewMode != 4)
                    {
                        Wait(1000);
                    }
                    Phase++;
                    break;

                case 2:
                    BuyMenu.Menu.Visible = true;

                    // Removed again in phase 4 or by OnBust itself.
                    PoliceBust += OnBust;

                    // The dealer tutorial is queued once and then marked done, so later trades
                    // skip it.
                    if (Main.Tutorials.IsTutorialCompleted(TutorialType.Dealers) == false)
                    {
                        var message1 = "Drug items for sale display a profit indicator, representing their profitability compared to market value. Lower values signify higher profit margins.";
                        var message2 = "Press ~INPUT_CELLPHONE_RIGHT~ to sell drugs to the dealer instead. Focus on selling items with higher buy prices for increased profits.";
                        Main.Tutorials.Add(1000,
                            (message1, 6000),
                            (message2, 8000)
                            );
                        Main.Tutorials.MarkTutorialCompleted(TutorialType.Dealers);
                    }
                    Phase++;
                    break;

                case 3:
                    // && binds tighter than ||, so this exits when BuyMenu is null or when both
                    // menus are hidden.
                    if (BuyMenu == null || BuyMenu.Visible == false && SellMenu.Visible == false)
                    {
                        goto case 4;
                    }

                    // Right switches from buy to sell and left switches back. Each refreshes items
                    // and blends to the matching camera.
                    if (BuyMenu.Visible && Game.IsControlPressed(Control.CellphoneRight))
                    {
                        BuyMenu.Visible = false;
                        SellMenu.Visible = true;
                        SellMenu.RefreshItems();
                        camera.ChangePerspective(perspective.Item2);
                    }
                    else if (BuyMenu.Visible == false && Game.IsControlPressed(Control.CellphoneLeft))
                    {
                        SellMenu.Visible = false;
                        BuyMenu.Visible = true;
                        BuyMenu.RefreshItems();
                        camera.ChangePerspective(perspective.Item1);
                    }
                    break;

                case 4:
                    // exit
                    PoliceBust -= OnBust;
                    camera.Clear();
                    DeleteCameras();
                    Player.Task.ClearAll();
                    Ped.Task.ClearLookAt();
                    // Set back to permanent after the trade, having been cleared in
                    // WaitForInteraction.
                    member.IsPermanent = true;
                    StartScenario();
                    // Returns to waiting for the next interaction rather than finishing.
                    Phase = 0;
                    break;
            }
        }

        private void WaitForInteraction()
        {            
            // Within 3 units the prompt shows every frame. Otherwise it keeps the scenario running
            // and polls every 500 ms, or every 1000 ms beyond 50 units.
            if (Position.DistanceTo(Player.Position) < 3f)
            {
                GTA.UI.Screen.ShowHelpTextThisFrame("Press ~INPUT_CONTEXT~ to speak to the drug dealer.");
                if (Game.IsControlJustPressed(Control.Context))
                {
                    member.IsPermanent = false;
                    Phase = 1;
                }
            }
            else
            {
                StartScenario();

                int waitTime = 500;
                if (Position.DistanceTo(Player.Position) > 50f)
                {
                    waitTime = 1000;
                }
                Wait(waitTime);
            }
        }

        private void StartScenario()
        {
            // A new random scenario is started only when none is active, so repeated calls don't
            // restart it.
            if (IsActiveInScenario() == false)
            {
                var scenarios = new string[] { "world_human_drug_dealer_hard", "world_human_smoking_pot", "world_human_smoking", "world_human_guard_stand" };
                Ped.Task.StartScenario(scenarios[Random.Next(scenarios.Length)], Ped.Heading);
            } 
        }

        private void OnBust(object sender, EventArgs e)
        {
            // Unsubscribes first so a second raise cannot run this again.
            PoliceBust -= OnBust;
            ClearTasksImmediately();
            Ped.PlayAmbientSpeech("GENERIC_FRIGHTENED_HIGH", SpeechModifier.Force);
            Ped.Task.ReactAndFlee(Player);
            Player.Task.ClearAll();
            Finish();
            DeleteCameras();
        }

        private void CreateCameras()
        {
            // Both cameras sit 1 unit behind and 0.6 above the player, rotated to the player's
            // heading plus 30 degrees.
            Vector3 cameraOffset = -Player.ForwardVector * 1f + new Vector3(0f, 0f, 0.6f);
            Vector3 rotation = new Vector3(0f, 0f, Game.Player.Character.Heading + 30f);
            Vector3 heightVector = new Vector3(0f, 0f, 0.25f);

            Camera cam1 = CreateCamera(right: true, rotation, heightVector, cameraOffset);
            Camera cam2 = CreateCamera(right: false, rotation, heightVector, cameraOffset);

            perspective = (cam1, cam2);
        }


        private void DeleteCameras()
        {
            perspective.Item1.Delete();
            perspective.Item2.Delete();
        }

        private Camera CreateCamera(bool right, Vector3 rotation, Vector3 heightVector, Vector3 cameraOffset)
        {
            // right: true starts from the player's LeftPosition, moves 0.3 along -RightVector, and
            // aims 0.2 toward the vendor's left of its head. right: false mirrors this on the
            // other side. Both aim 0.25 below the head.
            float sideMultiplier = right ? -1f : 1f;
            Vector3 pedPos = right ? Player.LeftPosition : Player.RightPosition;
            Vector3 cameraPos = pedPos + Player.RightVector * (0.3f * sideMultiplier) + cameraOffset;
            var cam = World.CreateCamera(cameraPos, rotation, 35f);
            cam.PointAt(Ped.Bones[Bone.IK_Head].Position + Ped.RightVector * (0.2f * sideMultiplier) - heightVector);
            cam.Shake(CameraShake.Hand, 0.3f);
            return cam;
        }

        public override void Finish()
        {
            // Clears the script camera only while one is active, so ending from phase 0 leaves the
            // gameplay camera alone.
            if (camera.Activated)
            {
                camera.Clear();
            }
            Finished = true;
            Main.ObjectPool.Remove(this);
        }
    }
}
