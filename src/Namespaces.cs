// Namespaces that the library's files import and that hold nothing they use.
namespace RecoveryBLL.Model { }
namespace RecoveryBLL.Utility.GeneratorReport { }
namespace SqliteDAO.Model.DeviceModel { }
namespace SqliteDAO.ManifestData { }
namespace SqliteDAO.CallBackEvents { }
namespace ToolsBag.EnumHelper { }
namespace ToolsBag.RecoveryResult { }
