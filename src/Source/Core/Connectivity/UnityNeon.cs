using UnityEngine;

namespace Source.Core.Connectivity {
    public enum SceneLocation {
        Boot,
        Home,

        // Names other copies of the client use for the same values.
        Login = Boot,
        MainMenu = Home,
    }
}
