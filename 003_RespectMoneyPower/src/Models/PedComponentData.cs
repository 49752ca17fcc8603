/*
 * Serializable record of one ped component: its component type, index and texture index.
 */
using GTA;

namespace RespectMoneyPower.Models
{
    [System.Serializable]
    public struct PedComponentData
    {
        public PedComponentType Type;
        public int Index;
        public int TextureIndex;
    }
}
