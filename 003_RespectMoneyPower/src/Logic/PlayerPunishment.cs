/*
 * Applies a one-time penalty when the player dies or is being arrested: both cases wipe the player
 * inventory and any stash being carried, and death also sets money to zero. The punished flag
 * stays set until the player is alive and no longer under arrest, so the penalty runs once per
 * incident. The notification is held back until the player can control the character again.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Models;
using BF = BehavioursFramework;

namespace RespectMoneyPower.Logic
{
    public class PlayerPunishment : BF.IProcessable
    {
        private bool punished;
        private bool waitingForControl;
        private string notificationMessage;

        public void Process()
        {
            Player player = Game.Player;
            bool isArrested = Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, player, false);

            if (!punished && (player.Character.IsDead || isArrested))
            {
                Main.PlayerInventory?.Clear();
                Stash playerStash = Main.PlayerStash;
                if (playerStash != null && playerStash.State == StashState.Carrying)
                {
                    playerStash.Inventory.Clear();
                }

                // Death is checked first, so if both hold, the robbery message is shown.
                if (player.Character.IsDead)
                {
                    player.Money = 0;
                    notificationMessage = "You have been ~r~robbed~w~! All your money and drugs are gone!";
                }
                else if (isArrested)
                {


                    notificationMessage = "You have been ~b~arrested~w~! All your drugs have been confiscated!";
                }

                punished = true;
                waitingForControl = true;
            }
            else if (punished && player.Character.IsAlive && !isArrested)
            {
                punished = false;
            }

            if (waitingForControl && player.CanControlCharacter)
            {
                GTA.UI.Notification.Show(notificationMessage);
                waitingForControl = false;
            }
        }
    }
}
