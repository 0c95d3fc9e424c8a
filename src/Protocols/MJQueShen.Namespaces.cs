// The QueShen room's round-info file names these namespaces in its usings and takes nothing from them.
namespace stLobbyConsole { }
namespace HelpAsset.Majiang { }
