// The XueLiu robot's file names these namespaces in its usings and takes nothing from them.
namespace Protocols.Role { }
namespace BaseData { }
