// Stand-in for the publisher SDK namespaces that are imported but from which nothing is used (a type makes each exist).
namespace NPA.Auth
{
    internal static class Namespace { }
}

namespace NPA.Social
{
    internal static class Namespace { }
}

namespace NPA.Store
{
    internal static class Namespace { }
}

namespace NPA.Promotion
{
    internal static class Namespace { }
}

namespace TOYSDK
{
    internal static class Namespace { }
}

namespace com.nexon.toy
{
    internal static class Namespace { }
}

namespace Toy
{
    internal static class Namespace { }
}
