// Stands in for the WaypointMover plugin's namespace (Kamgam.WaypointMover): the namespace only, for the game's using line.
namespace Kamgam.WaypointMover
{
    internal class WaypointMoverNamespace
    {
    }
}
