// Stand-in for the DevExpress.Data library (not served): namespaces the code imports but takes nothing from.
namespace DevExpress.Data { }
namespace DevExpress.Data.Linq.Helpers { }
namespace DevExpress.Data.Filtering.Exceptions { }
