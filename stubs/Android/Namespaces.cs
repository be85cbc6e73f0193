// Stand-in for Mono.Android and the MvvmCross Android binding (not served here): namespaces the Android views import but take nothing from; a type is needed for a namespace to reach another assembly.
namespace Android.Gms.Samples.Vision.Ocrreader
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Telephony
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Net.Http
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Preferences
{
    internal static class NamespaceMarker
    {
    }
}

namespace MvvmCross.Plugin.Visibility
{
    internal static class NamespaceMarker
    {
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views.Binders
{
    internal static class NamespaceMarker
    {
    }
}

namespace Google.Android.Material
{
    internal static class NamespaceMarker
    {
    }
}
