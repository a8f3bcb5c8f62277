// Stand-in for Candlelight's HyperText (a uGUI text with hyperlinks): the game only imports its
// namespace, so the component is here with no members.
using UnityEngine.UI;

namespace Candlelight.UI
{
    public class HyperText : MaskableGraphic { }
}
