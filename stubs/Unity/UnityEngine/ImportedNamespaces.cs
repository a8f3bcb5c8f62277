// Stand-in for Unity namespaces the game only imports (no type of them is used): each holds an
// internal placeholder so the using directives resolve.
namespace UnityEngine.Assertions { internal static class AssertionsPlaceholder { } }
namespace UnityEngine.Video { internal static class VideoPlaceholder { } }
namespace UnityEngine.Playables { internal static class PlayablesPlaceholder { } }
namespace UnityEngine.UIElements { internal static class UIElementsPlaceholder { } }
namespace UnityEngine.UIElements.Experimental { internal static class UIElementsExperimentalPlaceholder { } }
namespace UnityEngine.InputSystem { internal static class InputSystemPlaceholder { } }
namespace UnityEngine.Experimental.Rendering.Universal { internal static class ExperimentalUniversalPlaceholder { } }
