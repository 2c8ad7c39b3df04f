// Stand-in for UnityEngine.LayerMask (Unity engine, not available here): a bit per layer, converting to and from int.
// Layer names are Unity's builtin ones plus those the host registers with SetLayerName.
namespace UnityEngine {
    public struct LayerMask {
        int mask;

        public int value { get => mask; set => mask = value; }

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int v) => new LayerMask { mask = v };

        static readonly string[] names = new string[32];
        static LayerMask() {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
        }

        // Host hook: names a layer (Unity keeps these in the project's tag manager; they outlive PlayerLoop.Reset).
        public static void SetLayerName(int layer, string name) { names[layer] = name; }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
        public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) {
            int m = 0;
            foreach (string n in layerNames) {
                int l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }
    }
}
