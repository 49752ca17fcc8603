/*
 * A member submenu for handing the player's weapons to a crew member. Refresh must set the member
 * before the menu opens, because opening rebuilds the "Give Weapon" list from that member. The
 * list's names are built in step with PlayerWeapons, so the item's selected index maps back to a
 * weapon hash. Activating gives the chosen weapon with its ammo, removes it from the player,
 * updates the Current label and rebuilds the list.
 */
using GTA;
using GTA.Native;
using LemonUI;
using LemonUI.Menus;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;

namespace RespectMoneyPower.View.Menus
{
    public class WeaponsMenu : CustomMenu
    {
        private readonly Description Info;
        private CrewMember Member;
        private NativeListItem<string> GiveItem;
        /// <summary>
        /// Kept index-aligned with the names in GiveItem by GetPlayerWeapons.
        /// </summary>
        private List<WeaponHash> PlayerWeapons;
        private Ped Player { get => Game.Player.Character; }
        /// <summary>
        /// Valid only while PlayerWeapons and GiveItem come from the same rebuild.
        /// </summary>
        private Weapon SelectedWeapon { get => Player.Weapons[PlayerWeapons[GiveItem.SelectedIndex]]; }
        private readonly NativeItem CurrentItem = new NativeItem("Current");

        public WeaponsMenu(Description profile) : base("WEAPONS", false)
        {
            IsMemberMenu = true;
            Info = profile;
            Menu.Add(CurrentItem);
            Menu.Closing += OnClosing;
            profile.SetAsBanner(Menu);
            Components.Add(Info);
            Info.Recalculate(Menu);
            Menu.Opening += OnOpening;
        }

        private void OnOpening(object sender, System.EventArgs e)
        {
            // The ItemChanged handler is attached to the item that UpdateGiveItem just created.
            UpdateGiveItem();
            GiveItem.ItemChanged += OnWeaponChanged;
            CurrentItem.Description = "Their current best weapon.";
        }

        /// <summary>
        /// Removes the previous list item first so the menu keeps only one, then adds the new one
        /// after Current. It is enabled only when there is something to give and the member can
        /// interact.
        /// </summary>
        private void UpdateGiveItem()
        {
            if (GiveItem != null && Menu.Contains(GiveItem)) Menu.Remove(GiveItem);

            string[] itemList = GetPlayerWeapons().ToArray();
            GiveItem = new NativeListItem<string>("Give Weapon", itemList);
            GiveItem.Activated += OnActivated;
            GiveItem.Enabled = itemList.Any();
            Menu.Add(GiveItem);

            if (itemList.Length > 0)
            {
                if (!Member.CanInteract)
                {
                    GiveItem.Description = $"You're too far from this member to give them a weapon.";
                    GiveItem.Enabled = false;
                }
                else
                {
                    GiveItem.Description = $"Give them the selected weapon.";
                    GiveItem.Enabled = true;
                }
            }
            else
            {
                GiveItem.Description = $"You don't have any weapons to give.";
                GiveItem.Enabled = false;
            }
        }

        /// <summary>
        /// The Current row shows the member's best weapon name.
        /// </summary>
        public void Refresh(CrewMember member)
        {
            Member = member;
            CurrentItem.AltTitle = Member.Ped.Weapons.BestWeapon.LocalizedName;
        }

        /// <summary>
        /// Walks every WeaponHash value and keeps weapons the player has and the member lacks,
        /// excluding the unarmed, melee and thrown groups. Weapons without a localized name are
        /// listed under the hash's enum name.
        /// </summary>
        private List<string> GetPlayerWeapons()
        {
            PlayerWeapons = new List<WeaponHash>();
            var weapons = new List<string>();
            foreach (WeaponHash hash in Enum.GetValues(typeof(WeaponHash)))
            {
                if (Player.Weapons.HasWeapon(hash) && !Member.Ped.Weapons.HasWeapon(hash))
                {
                    Weapon weapon = Player.Weapons[hash];
                    WeaponGroup weaponGroup = weapon.Group;
                    if (WeaponGroup.Unarmed != weaponGroup && WeaponGroup.Melee != weaponGroup && WeaponGroup.Thrown != weaponGroup)
                    {
                        string name = Player.Weapons[hash].LocalizedName;
                        weapons.Add(string.IsNullOrEmpty(name) ? $"{hash}" : name);
                        PlayerWeapons.Add(hash);
                    }
                }
            }

            return weapons;
        }

        private void OnWeaponChanged(object sender, ItemChangedEventArgs<string> e)
        {
            GiveItem.Description = $"Give your {e.Object.ToLower()} to this member.";
        }

        /// <summary>
        /// The give reads the hash and ammo from the player's inventory, so it happens before the
        /// weapon is removed. The rebuild then drops the weapon, since the member now has it.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            Member.Ped.Weapons.Give(SelectedWeapon.Hash, SelectedWeapon.Ammo, false, true);
            Player.Weapons.Remove(SelectedWeapon);
            CurrentItem.AltTitle = Member.Ped.Weapons.BestWeapon.LocalizedName;
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PICK_UP_WEAPON", "HUD_FRONTEND_CUSTOM_SOUNDSET", true);
            UpdateGiveItem();
        }

        private void OnClosing(object sender, EventArgs e) { }
    }
}
