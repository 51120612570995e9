// Stand-in for the CarbonInput plugin's CarbonInput.CarbonInputModule: the UI input module that lets a
// gamepad drive the EventSystem. It keeps its settings; with no pad connected it has nothing to feed.
using UnityEngine.EventSystems;

namespace CarbonInput
{
    public class CarbonInputModule : BaseInputModule
    {
        public bool InvertHorizontal;
        public bool InvertVertical;
    }
}
