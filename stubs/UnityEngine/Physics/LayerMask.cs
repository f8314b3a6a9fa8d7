// Stand-in for Unity's LayerMask (UnityEngine): a 32-bit layer mask with name lookups from the player's layer names.
using UnityEngine.Host;

namespace UnityEngine
{
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        static string BuiltinName(int layer)
        {
            switch (layer)
            {
                case 0: return "Default";
                case 1: return "TransparentFX";
                case 2: return "Ignore Raycast";
                case 4: return "Water";
                case 5: return "UI";
                default: return "";
            }
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32)
                return "";
            return Runtime.LayerNames[layer] ?? BuiltinName(layer);
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            for (int i = 0; i < 32; i++)
                if (LayerToName(i) == layerName)
                    return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }
}
