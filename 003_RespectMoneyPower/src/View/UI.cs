using GTA;
using LemonUI;
using LemonUI.Menus;
using LemonUI.Scaleform;
using RespectMoneyPower.Missions;
using RespectMoneyPower.Models;
using RespectMoneyPower.View.Components;
using RespectMoneyPower.View.Menus;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RespectMoneyPower
{
    /// <summary>
    /// The script's menus and on-screen parts, built once on first use. Fields are initialised in
    /// textual order: the pool and the menu list must come before any menu, since every menu
    /// registers in both.
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// Bar colours from high to low, each a fill and a background.
        /// </summary>
        public static readonly (Color, Color)[] DefaultBarColors =
        {
            (Color.FromArgb(90, 170, 70), Color.FromArgb(45, 90, 35)),
            (Color.FromArgb(230, 190, 60), Color.FromArgb(120, 100, 35)),
            (Color.FromArgb(190, 30, 30), Color.FromArgb(105, 25, 25)),
        };
        public static readonly ObjectPool Pool = new ObjectPool();
        public static readonly List<CustomMenu> Menus = new List<CustomMenu>();
        public static readonly MemberStatusContainer MemberStatusUI = new MemberStatusContainer();
        public static readonly MissionText MissionInterface = new MissionText(new PointF(30f, 180f), 431f);
        public static readonly MemberMenu CustomMemberMenu = new MemberMenu(new NativeMenu(string.Empty, "MEMBER"));
        public static readonly GangSelectionMenu GangSelectionMenu = new GangSelectionMenu();
        public static readonly MainMenu MainMenu = new MainMenu();
        public static readonly DrugMenu BuyMenu = new DrugMenu(new NativeMenu(string.Empty, "BUY"), DrugMenuType.Buy);
        public static readonly DrugMenu SellMenu = new DrugMenu(new NativeMenu(string.Empty, "SELL"), DrugMenuType.Sell);
        private static Marker PedMarker;
        private static BigMessage Message;
        private static int MessageEndTime;

        public static StashMenu StashMenu => MainMenu.StashMenu;
        public static bool MenuVisible => Menus.Any(m => m.Visible);
        /// <summary>
        /// Both are true while the stash menu or any menu under it is open: the stash keeps its
        /// trunk open and plays its close sound only once all of them are closed.
        /// </summary>
        public static bool IsStashMenuVisible => StashMenu.Visible || StashMenu.Children.Any(m => m.Visible);
        public static bool AreStashSubmenusVisible => IsStashMenuVisible;

        /// <summary>
        /// Closes every open menu, or opens the gang choice while the player has no gang and the
        /// main menu once one is chosen.
        /// </summary>
        public static void ToggleMenu()
        {
            if (MenuVisible)
            {
                foreach (CustomMenu menu in Menus.Where(m => m.Visible).ToList())
                {
                    menu.Visible = false;
                }
            }
            else if (Main.PlayerGang == null)
            {
                GangSelectionMenu.Visible = true;
            }
            else
            {
                MainMenu.Visible = true;
            }
        }

        public static void SetMenuColor(Gang gang)
        {
            MainMenu.SetMenuGangColor(gang);
            foreach (CustomMenu menu in Menus)
            {
                menu.Color = gang.Color;
            }
        }

        /// <summary>
        /// Shows the message for five seconds, replacing any message still showing.
        /// </summary>
        public static void ShowBigMessage(BigMessage message)
        {
            if (Message != null)
            {
                Message.Visible = false;
                Pool.Remove(Message);
            }
            Message = message;
            MessageEndTime = Game.GameTime + 5000;
            Pool.Add(message);
            message.Visible = true;
        }

        /// <summary>
        /// Marks the ped with a member marker while a menu stays open.
        /// </summary>
        public static void MarkPed(Ped ped, Color color)
        {
            PedMarker = new Marker(ped, color, false, true);
        }

        /// <summary>
        /// Runs every frame: the menu pool, the components of visible menus, the missions menu's
        /// time left, the member status, the ped marker and the big message.
        /// </summary>
        public static void Process()
        {
            Pool.Process();
            foreach (CustomMenu menu in Menus.Where(m => m.Visible))
            {
                foreach (IDrawable component in menu.Components)
                {
                    component.Draw();
                }
            }
            if (MainMenu.MissionMenu.Visible)
            {
                MainMenu.MissionMenu.Update();
            }
            MemberStatusUI.Update();
            if (MemberStatusUI.Visible)
            {
                MemberStatusUI.Draw();
            }
            if (PedMarker != null)
            {
                if (MenuVisible) PedMarker.Draw();
                else PedMarker = null;
            }
            if (Message != null && Game.GameTime > MessageEndTime)
            {
                Message.Visible = false;
                Pool.Remove(Message);
                Message = null;
            }
        }
    }
}
