// Stand-in for the AssetsTools.NET package, which no registry here serves.
// Form1.cs imports its two namespaces and calls nothing of them, so they are declared empty.
namespace AssetsTools.NET
{
}

namespace AssetsTools.NET.Extra
{
}
