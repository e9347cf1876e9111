// Stand-in for the DevExpress.Data library (not served): namespaces the code imports but takes nothing from.
// A namespace only exists in an assembly through a type, hence the empty markers.
namespace DevExpress.Data { internal static class NamespaceMarker { } }
namespace DevExpress.Data.Linq.Helpers { internal static class NamespaceMarker { } }
namespace DevExpress.Data.Filtering.Exceptions { internal static class NamespaceMarker { } }
