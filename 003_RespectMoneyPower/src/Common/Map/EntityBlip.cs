/*
 * Pairs an entity with its map blip and keeps Main.Blips in step with it. The gang factory adds
 * the blip to that list, and Delete removes it from the list before deleting the blip. Terminate
 * becomes true once the entity is dead.
 */
using GTA;
using RespectMoneyPower.Models;

namespace RespectMoneyPower.Common.Map
{
    public class EntityBlip
    {
        public Entity Entity { get; }
        public Blip Blip { get; }
        public bool Terminate { get { return Entity.IsDead; } }

        public EntityBlip(Entity entity, Blip blip)
        {
            Entity = entity;
            Blip = blip;
        }

        public static EntityBlip CreateForGangPed(Ped ped, Gang gang)
        {
            Blip blip = ped.AddBlip();
            blip.Color = gang.BlipColor;
            blip.Scale = 0.75f;
            blip.IsShortRange = true;
            blip.Name = gang.AbbreviatedName;
            Main.Blips.Add(blip);
            return new EntityBlip(ped, blip);
        }

        public void Delete()
        {
            Main.Blips.Remove(Blip);
            Blip.Delete();
        }
    }
}
