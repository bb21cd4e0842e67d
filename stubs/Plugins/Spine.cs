// Stands in for the Spine runtime's Unity namespace (Spine.Unity): the namespace only, for the game's using line.
namespace Spine.Unity
{
    internal class SpineNamespace
    {
    }
}
