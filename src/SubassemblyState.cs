using UnityEngine;

/// <summary>
/// Lifecycle of a subassembly; Subassembly sets Moving and Upgrading itself.
/// </summary>
public enum SubassemblyState
{
    New,
    Moving,
    Upgrading,
    Ready
}
