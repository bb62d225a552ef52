// Stand-in for the UnityEngine.UI and UnityEngine.Assertions namespaces, imported by the code but not otherwise used.
namespace UnityEngine.UI {
    internal static class NamespaceHolder { }
}

namespace UnityEngine.Assertions {
    internal static class NamespaceHolder { }
}
