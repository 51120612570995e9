using UnityEngine;

namespace Source.Core.Connectivity {
    public enum SceneLocation {
        Boot,
        Home
    }
}
