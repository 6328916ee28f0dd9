// Stand-in for Unity: Light. Plain: it holds its enabled state and lights nothing.
namespace UnityEngine
{
    public sealed partial class Light : Behaviour { }
}
