/*
 * Lists every active mission and shows the highlighted one's details in a mission profile
 * component. Each opening rebuilds the rows and the row-to-mission map from the active missions.
 * Selecting a row looks its mission up in that map, and closing cleans the profile's headshots.
 * Update forwards to the profile only once a mission has been shown.
 */
using LemonUI.Menus;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Missions;
using RespectMoneyPower.View.Components;
using System.Collections.Generic;
using System.Drawing;

namespace RespectMoneyPower.View.Menus
{
    public class MissionMenu : CustomMenu
    {
        private readonly MissionProfile Profile;
        /// <summary>
        /// Keyed by row so selection can find its mission; it is cleared together with the menu, so
        /// no row from an earlier opening stays mapped.
        /// </summary>
        private Dictionary<NativeItem, Mission> MissionItems = new Dictionary<NativeItem, Mission>();

        public MissionMenu() : base(new NativeMenu(string.Empty, "MISSIONS"), true)
        {
            Profile = new MissionProfile(Menu);
            Components.Add(Profile);

            Menu.ItemActivated += OnActivated;
            Menu.SelectedIndexChanged += OnSelected;
            Menu.Opening += OnOpening;
            Menu.Closing += OnClosing;
        }

        private void OnOpening(object sender, System.EventArgs e)
        {
            RefreshItems();
        }

        private void RefreshItems()
        {
            Menu.Clear();
            MissionItems.Clear();
            foreach (var mission in MissionHandler.ActiveMissions)
            {
                var item = new NativeItem(mission.Title, string.Empty);
                MissionItems.Add(item, mission);
                Menu.Add(item);
            }
        }

        public void Update()
        {
            if (Profile != null && Profile.Mission != null)
            {
                Profile.Update();
            }
        }

        private void OnClosing(object sender, System.EventArgs e)
        {
            Profile.Headshots.Clean();
        }

        private void OnActivated(object sender, ItemActivatedArgs e)
        {
            NativeItem item = e.Item;
        }

        private void OnSelected(object sender, SelectedEventArgs e)
        {
            NativeItem item = Menu.SelectedItem;
            // The indexer throws for an unmapped row; every row comes from RefreshItems, so each
            // one has an entry.
            Mission mission = MissionItems[item];
            // The mission is shown with an empty PointF as its position.
            Profile.Refresh(mission, new PointF());
        }
    }
}
