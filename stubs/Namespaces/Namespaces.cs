// Stand-ins for the MiniJSON and FullSerializer libraries, which src/ only names in using lines.
namespace MiniJSON
{
    static class Unused
    {
    }
}

namespace FullSerializer
{
    static class Unused
    {
    }
}
