// Stand-in for the TextMesh Pro and Cinemachine packages: the game only names their namespaces in
// using lines, so each holds one empty marker.
namespace TMPro { internal static class PackageMarker { } }
namespace Unity.Cinemachine { internal static class PackageMarker { } }
