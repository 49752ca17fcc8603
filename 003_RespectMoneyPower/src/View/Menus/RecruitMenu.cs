/*
 * Lists the recruits the recruitment pool currently offers, with each one's cost, and lets the
 * player hire them into the crew. Opening the menu refreshes the pool, registers headshots and
 * rebuilds the rows; closing it unregisters the headshot of each recruit ped. The crew size cap
 * comes from player respect, and LockRecruits applies it to every row, either locking rows or
 * enabling only those the player can afford. Highlighting a row shows that recruit's profile and
 * marks their ped. If that recruit is no longer spawned, the pool drops expired recruits and the
 * list is rebuilt.
 */
using RespectMoneyPower.Logic;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using GTA;
using System;
using System.Linq;
using Models = RespectMoneyPower.Models;
using System.Drawing;
using System.Collections.Generic;
using GTA.Native;
using LemonUI.Menus;

namespace RespectMoneyPower.View.Menus
{
    public class RecruitMenu : CustomMenu
    {
        readonly Description Profile;

        private List<Models.Recruit> Recruits => Main.RecruitmentPool.Recruits;
        private bool CanRecruit
        {
            get
            {
                // The cap is the floor of respect times ten. Respect 0.35 gives 3.5, floored to 3,
                // so hiring is allowed while the crew has fewer than 3 members. Any respect below
                // 0.1 gives a cap of 0.
                var maxMembers = (int)Math.Floor(Main.PlayerRespect * 10f);
                return Main.PlayerCrew.Members.Count < maxMembers;
            }
        }

        public RecruitMenu(NativeMenu menu) : base(menu, true)
        {
            Profile = new Description(menu, DescriptionType.Default);
            Components.Add(Profile);
            Profile.Recalculate(menu);

            Menu.NoItemsText = "There are no recruits currently available.";
            Menu.Opening += OnOpening;
            Menu.Closing += OnClosing;
        }

        private void OnOpening(object sender, EventArgs e)
        {
            Main.RecruitmentPool.Refresh();
            Main.RecruitmentPool.RegisterHeadshots();
            RefreshItems();
        }

        private void OnClosing(object sender, EventArgs e)
        {
            foreach(var member in Recruits)
            {
                Main.Headshots.Unregister(member.Ped);
            }
        }

        public void RefreshItems()
        {
            Menu.Items.Clear();

            if (Recruits.Any())
            {
                foreach(var member in Recruits)
                {
                    // The name becomes the row title, and every handler finds the recruit again by
                    // matching that title, not the row's position.
                    var item = new NativeItem(member.Name, "", $"${member.Cost}");
                    item.Selected += OnSelected;
                    Menu.Add(item);
                }

                Menu.ItemActivated += OnActivated;
                Menu.SoundActivated = NativeMenu.DefaultActivatedSound;
                Profile.Enabled = true;

                LockRecruits();
            }
            else
            {
                Profile.Enabled = false;
            }

            Menu.Recalculate();
            if (Menu.Items.Count == 0) Menu.Next();
        }

        private void LockRecruits()
        {
            foreach(var item in Menu.Items)
            {
                if(!CanRecruit)
                {
                    // Rows that already carry a badge, such as the tick on a hired recruit, keep
                    // it. All other rows get a lock and lose their price.
                    if (item.RightBadgeSet == null)
                    {
                        item.RightBadgeSet = new BadgeSet("commonmenu", "shop_lock", "shop_lock");
                        item.AltTitle = string.Empty;
                    }
                }
                else
                {
                    var recruit = Recruits.FirstOrDefault(m => m.Name == item.Title);
                    // The comparison is strict, so with $500 and a $500 cost the row is disabled.
                    // If no recruit matches the title, the lifted comparison against null is false
                    // and the row is disabled as well.
                    item.Enabled = Game.Player.Money > recruit?.Cost;
                }
            }

            Menu.SoundActivated = CanRecruit ? NativeMenu.DefaultActivatedSound : NativeMenu.DefaultDisabledSound;
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            var item = Menu.SelectedItem;

            if (CanRecruit)
            {
                var recruit = Recruits.FirstOrDefault(m => m.Name == item.Title); // should be unique

                if (recruit != null)
                {
                    // Blocks hiring the same name twice, since a hired recruit's row stays in the
                    // list with its tick.
                    var duplicate = Main.PlayerCrew.Members.Any(m => m.Name == recruit.Name);

                    if (!duplicate)
                    {
                        item.AltTitle = string.Empty;
                        item.RightBadgeSet = new BadgeSet("commonmenu", "shop_tick_icon", "shop_tick_icon");
                        item.RightBadge.Color = Color.Black;

                        Game.Player.Money -= recruit.Cost;
                        Main.PlayerCrew.Recruit(recruit);
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ROBBERY_MONEY_TOTAL", "HUD_FRONTEND_CUSTOM_SOUNDSET", true);
                        // Runs again because the crew size and the player's money have just
                        // changed, which can lock or disable other rows.
                        LockRecruits();

                        if (!Main.Tutorials.IsTutorialCompleted(TutorialType.Recruits))
                        {
                            var statsTip = "You have recruited your first crew member. Each member is rated on hustle and combat for selling drugs and fighting skills, respectively.";
                            var respectTip = "The key indicator to watch is respect, which decreases as they work. Pay them well to maintain or boost their respect.";
                            Main.Tutorials.Add(1000, (statsTip, 8000), (respectTip, 8000));
                            Main.Tutorials.MarkTutorialCompleted(TutorialType.Recruits);
                        }
                    }
                }
            }
            else
            {
                // Without enough respect the profile is hidden and the row's description shows the
                // reason instead.
                Profile.Enabled = false;
                item.Description = "Not enough respect to recruit new members.";
            }
        }

        private void OnSelected(object sender, SelectedEventArgs e)
        {
            var item = Menu.SelectedItem;
            var recruit = Recruits.FirstOrDefault(m => m.Name == item.Title);

            if (recruit != null)
            {
                if (recruit.IsSpawned)
                {
                    Profile.Set(recruit);
                    Profile.Recalculate(Menu);
                    Profile.Enabled = true;
                    UI.MarkPed(recruit.Ped, recruit.Gang.Color);
                    // Clears any respect message that OnActivated set on this row.
                    item.Description = string.Empty;
                }
                else
                {
                    Main.RecruitmentPool.RemoveExpiredRecruits();
                    RefreshItems();
                }
            }
            else
            {
                RefreshItems();
            }

            foreach(var i in Menu.Items)
            {
                if(i.RightBadgeSet != null)
                {
                    // Only badged rows are recolored: the highlighted one black and all others
                    // white.
                    i.RightBadge.Color = i == item ? Color.Black : Color.White;
                }
            }
        }
    }
}
