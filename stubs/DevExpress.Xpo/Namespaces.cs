// Stand-in for DevExpress XPO, which no registry serves here: namespaces that the files only name in a using.
namespace DevExpress.Data.Linq { }
namespace DevExpress.Data.Linq.Helpers { }
namespace DevExpress.Data.Filtering.Helpers { }
namespace DevExpress.Xpo.Helpers { }
namespace DevExpress.Xpo.Logger { }
namespace DevExpress.Xpo.Logger.Transport { }
