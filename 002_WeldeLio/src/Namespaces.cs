// Namespaces that using lines of this project name but that no type of the tree lives in.
namespace ChromeHostManager { }

namespace ConfigNamespace { }

namespace Utils.Extensions { }
