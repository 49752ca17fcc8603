/*
 * Lets the player pick a gang while a scripted camera frames the player with two peds of the
 * highlighted gang beside them. Opening lists the gangs and stages the first one. Each selection
 * change tears the scene down and rebuilds it for the new gang, and activating a row or closing
 * tears it down. Staging freezes the player, swaps the rendering camera and spawns peds recorded
 * in Main.ScriptEntities; cleanup reverses each step, including any lowering of the player.
 * Activating a row assigns the gang and recolours every registered menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using LemonUI;
using LemonUI.Menus;
using LemonUI.Modding;
using LemonUI.Scaleform;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using RespectMoneyPower.View.Menus;

namespace RespectMoneyPower.View.Menus
{
    public class GangSelectionMenu : CustomMenu
    {
        private Camera selectionCamera;
        private Ped leftGangMember;
        private Ped rightGangMember;
        private List<Ped> spawnedGangMembers;
        /// <summary>
        /// Sums how far the player was lowered across spawns, so two failed ground checks give 1.0.
        /// Cleanup raises the player by it and resets it to zero.
        /// </summary>
        private float playerDrop;

        public GangSelectionMenu() :
            base(new NativeMenu(string.Empty, "AFFILIATION"), true)
        {
            Menu.Opening += OnOpening;
            Menu.Closing += OnClosing;
            Menu.SelectedIndexChanged += OnSelected;
            Menu.ItemActivated += OnActivated;
            spawnedGangMembers = new List<Ped>();
        }

        private void OnOpening(object sender, EventArgs e)
        {
            if (Function.Call<int>(unchecked((Hash)0x8D4D46230B2C353AUL)) != 0)
            {
                Function.Call(unchecked((Hash)0x5A4F9EDF1673F704UL), 0);
            }
            RefreshItems();
            // The first gang matches the first row, since both come from Main.Gangs in the same
            // order.
            SetupCameraAndGangMembers(Main.Gangs.First());
            Audio.PlaySoundFrontendAndForget("QUIT_WHOOSH", "HUD_MINI_GAME_SOUNDSET");
        }

        private void OnClosing(object sender, EventArgs e)
        {
            CleanupCameraAndGangMembers();
        }

        private void RefreshItems()
        {
            Menu.Clear();
            foreach (Gang gang in Main.Gangs)
            {
                NativeItem item = new NativeItem(gang.Name, $"~italic~\"{gang.Description}\"");
                Menu.Add(item);
            }
        }

        private void SetupCameraAndGangMembers(Gang gang)
        {
            Ped player = Game.Player.Character;
            player.IsPositionFrozen = true;

            // Position the camera at face height and directly centered on the player
            Vector3 cameraPosition = player.Position + new Vector3(0, 0, 0.5f) + (player.ForwardVector * 2.5f);
            // The target is 0.15 m below the camera's height, so from 2.5 m the camera looks
            // slightly down at the player.
            Vector3 cameraTarget = player.Position + new Vector3(0, 0, 0.35f);

            // Create and activate the camera
            selectionCamera = World.CreateCamera(cameraPosition, Vector3.Zero, 30);
            selectionCamera.PointAt(cameraTarget);
            // Switching the rendering camera replaces the game view until cleanup sets it back to
            // null.
            World.RenderingCamera = selectionCamera;

            // Setup gang members just behind the player
            // The members stand 0.6 m to each side and 0.25 m behind the player.
            Vector3 leftPosition = player.Position - (player.RightVector * 0.6f) -
                                   (player.ForwardVector * 0.25f);
            Vector3 rightPosition = player.Position + (player.RightVector * 0.6f) -
                                    (player.ForwardVector * 0.25f);

            leftGangMember = SetupGangMember(gang, leftPosition);
            rightGangMember = SetupGangMember(gang, rightPosition);
        }

        private Ped SetupGangMember(Gang gang, Vector3 position)
        {
            // The menu colour follows whichever gang is being staged.
            Color = gang.Color;
            Ped player = Game.Player.Character;
            if (World.GetGroundHeight(position, out float groundZ))
            {
                // The ped is placed at ground height when ground is found.
                position.Z = groundZ;
            }
            else
            {
                // If no ground is found, the player is lowered instead, until cleanup, and the ped
                // keeps the unadjusted height.
                player.Position -= new Vector3(0, 0, 0.5f);
                playerDrop += 0.5f;
            }

            string[] idleAnims = { "mp_corona@team_idles@male_a", "mp_corona@team_idles@male_b", "mp_corona@team_idles@male_c" };
            Ped gangMember = World.CreatePed(gang.RandomModel, position, Game.Player.Character.Heading);
            if (gangMember is not null)
            {
                // Each ped plays a randomly chosen idle set in a loop, with events blocked and
                // position frozen.
                gangMember.Task.PlayAnimation(idleAnims[Main.Random.Next(idleAnims.Length)], "idle", 12f, -1, AnimationFlags.Loop);
                gangMember.BlockPermanentEvents = true;
                gangMember.IsPositionFrozen = true;
                spawnedGangMembers.Add(gangMember);
            }
            // Cleanup removes the ped from this registry before deleting it.
            Main.ScriptEntities.Add(gangMember);
            return gangMember;
        }

        private void CleanupCameraAndGangMembers()
        {
            // Deactivate and destroy the camera
            if (selectionCamera != null)
            {
                // The rendering camera is cleared before the camera is destroyed, so the view
                // returns to gameplay.
                World.RenderingCamera = null;
                selectionCamera.Destroy();
                selectionCamera = null;
            }

            // Destroy gang members
            if (leftGangMember != null)
            {
                Main.ScriptEntities.Remove(leftGangMember);
                leftGangMember.Delete();
                leftGangMember = null;
            }

            if (rightGangMember != null)
            {
                Main.ScriptEntities.Remove(rightGangMember);
                rightGangMember.Delete();
                rightGangMember = null;
            }

            foreach(Ped spawnedGangMember in spawnedGangMembers)
            {
                if (spawnedGangMember is not null)
                {
                    Main.ScriptEntities.Remove(spawnedGangMember);
                    spawnedGangMember.Delete();
                }
            }
            spawnedGangMembers.Clear();

            Game.Player.Character.IsPositionFrozen = false;
            // Undoes the accumulated lowering after the player is unfrozen.
            Game.Player.Character.Position += new Vector3(0, 0, playerDrop);
            playerDrop = 0f;
        }

        void OnSelected(object sender, SelectedEventArgs e)
        {
            NativeItem item = Menu.SelectedItem;
            // Rows are titled with gang names, so the lookup goes by title; if no gang matches,
            // the scene stays as it is.
            Gang gang = Main.FindGangByName(item.Title);
            if (gang is not null)
            {
                CleanupCameraAndGangMembers();
                SetupCameraAndGangMembers(gang);
            }
        }

        void OnActivated(object sender, ItemActivatedArgs e)
        {
            NativeItem item = Menu.SelectedItem;
            Gang gang = Main.FindGangByName(item.Title);
            if (gang is not null)
            {
                // The scene is torn down before the gang is assigned, which unfreezes the player
                // and restores the camera first.
                CleanupCameraAndGangMembers();
                Main.AssignPlayerGang(gang);
                UI.MainMenu.SetMenuGangColor(gang);
                foreach(CustomMenu menu in UI.Menus)
                {
                    menu.Color = gang.Color;
                }
                BigMessage message = new BigMessage("GANG INITIATED", $"You are now a member of the {gang.AbbreviatedName}.");
                Audio.PlaySoundFrontendAndForget("CHECKPOINT_NORMAL", "HUD_MINI_GAME_SOUNDSET");
                UI.ShowBigMessage(message);
            }
            // The menu is hidden whether or not a gang matched.
            Menu.Visible = false;
        }
    }
}
