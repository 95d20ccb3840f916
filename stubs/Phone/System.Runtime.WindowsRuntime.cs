// Stand-in for the WinRT interop namespaces the app imports without using a type of them (the stream extension
// methods it calls are in System.IO, with the storage types): each holds only a marker.

namespace System.Runtime.InteropServices.WindowsRuntime
{
    // The app imports this namespace without using a type of it; the marker keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace System.Runtime.WindowsRuntime
{
    // The app imports this namespace without using a type of it; the marker keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}
