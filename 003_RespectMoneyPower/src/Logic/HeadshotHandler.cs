/*
 * Caches one ped headshot per ped. The first GetHeadshot or GetTexture call for an unseen ped
 * registers a headshot natively, waits until it is ready, and stores its sprite, texture
 * dictionary name and native handle in parallel maps. Later calls read straight from those maps. A
 * failed registration is not cached, so the next call retries and shows the error notification
 * again. Clean releases entries for peds that no longer exist, and UnregisterAll releases every
 * stored native handle and empties all state.
 */
using GTA;
using GTA.Native;
using System.Drawing;
using System.Collections.Generic;
using GTA.UI;

namespace RespectMoneyPower.Logic
{
    public class HeadshotHandler
    {
        /// <summary>
        /// Shared fallback that GetHeadshot returns whenever registration fails; it is never added
        /// to the maps, so Unregister never touches it.
        /// </summary>
        private static Sprite DefaultSprite = new("CHAR_DEFAULT", "CHAR_DEFAULT", Main.HeadshotSizeDefault, System.Drawing.PointF.Empty);

        /// <summary>
        /// Used only by Clean to find destroyed peds; RegisterHeadshot fills the three maps below
        /// together, and Unregister and UnregisterAll empty them together.
        /// </summary>
        private HashSet<Ped> registeredPeds    = new HashSet<Ped>();
        private Dictionary<Ped, Sprite> headshots = new Dictionary<Ped, Sprite>();
        private Dictionary<Ped, string> textures   = new Dictionary<Ped, string>();
        /// <summary>
        /// Native headshot handles; each one must be passed to UNREGISTER_PEDHEADSHOT to release
        /// it.
        /// </summary>
        private Dictionary<Ped, int> handles       = new Dictionary<Ped, int>();

        public Sprite GetHeadshot(Ped ped)
        {
            var hadFound = true;
            // The textures map is the key checked here, and RegisterHeadshot only runs when the
            // ped has no entry, so its Add calls cannot hit a duplicate key.
            if(!textures.ContainsKey(ped))
            {
                hadFound = RegisterHeadshot(ped);
            }

            return hadFound ? headshots[ped] : DefaultSprite;
        }
        public string GetTexture(Ped ped)
        {
            var hadFound = true;
            if(!textures.ContainsKey(ped))
            {
                hadFound = RegisterHeadshot(ped);
            }

            return hadFound ? textures[ped] : string.Empty;
        }

        public void Clean()
        {
            // Clean up destroyed peds
            foreach(var ped in registeredPeds)
            {
                // Only the maps change inside this loop, because removing from registeredPeds
                // while enumerating it would invalidate the enumerator; the set is trimmed
                // afterwards by RemoveWhere.
                if(ped == null || !ped.Exists())
                {
                    Unregister(ped);
                }
            }
            
            registeredPeds.RemoveWhere(ped => ped == null || !ped.Exists());
        }

        public void UnregisterAll()
        {
            foreach (var handle in handles.Values)
            {
                Function.Call<int>(Hash.UNREGISTER_PEDHEADSHOT, handle);
            }

            handles.Clear();
            headshots.Clear();
            textures.Clear();
            registeredPeds.Clear();
        }
        public void Unregister(Ped ped)
        {
            if(handles.ContainsKey(ped))
            {
                Function.Call<int>(Hash.UNREGISTER_PEDHEADSHOT, handles[ped]);
                handles.Remove(ped);
                headshots.Remove(ped);
                textures.Remove(ped);
            }
        }

        /// <summary>
        /// Polls readiness while yielding, up to 2000 ms of game time. On timeout, the handle is
        /// unregistered and not stored.
        /// </summary>
        private bool RegisterHeadshot(Ped ped)
        {
            if(ped != null && ped.Exists())
            {
                var handle = Function.Call<int>(Hash.REGISTER_PEDHEADSHOT, ped);

                var deadline = Game.GameTime + 2000;
                var hadTimedOut = false;
                while(!Function.Call<bool>(Hash.IS_PEDHEADSHOT_READY, handle))
                {
                    Script.Yield();
                    if(Game.GameTime > deadline)
                    {
                        hadTimedOut = true;
                        break;
                    }
                }

                if(!hadTimedOut)
                {
                    string txd = Function.Call<string>(Hash.GET_PEDHEADSHOT_TXD_STRING, handle);
                    // The texture dictionary name doubles as the texture name.
                    Sprite sprite = new(txd, txd, Main.HeadshotSizeDefault, System.Drawing.PointF.Empty);
                    textures.Add(ped, txd);
                    headshots.Add(ped, sprite);
                    handles.Add(ped, handle);

                    registeredPeds.Add(ped);
                    return true;
                }
                else
                {
                    Function.Call<int>(Hash.UNREGISTER_PEDHEADSHOT, handle);
                    Notification.Show("~r~Error:~w~ Failed to create ped headshot.");
                    return false;
                }
            }
            else
            {
                Notification.Show("~r~Error:~w~ Ped does not exist.");
                return false;
            }
        }
    }
}
