// Stand-in for namespaces the code only imports (using lines with no member used):
// Android.Text.Method, Android.Views.Accessibility, AndroidX.Core.Graphics(.Drawable),
// Plugin.BreachDetector.
// Each holds one internal type so that the namespace exists and no new name is visible.
namespace Android.Text.Method { internal static class NamespaceMarker { } }
namespace Android.Views.Accessibility { internal static class NamespaceMarker { } }
namespace AndroidX.Core.Graphics { internal static class NamespaceMarker { } }
namespace AndroidX.Core.Graphics.Drawable { internal static class NamespaceMarker { } }
namespace Plugin.BreachDetector { internal static class NamespaceMarker { } }
