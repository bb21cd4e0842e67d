/// <summary>
/// Tasks' state: no task selected, one selected, or awaiting another.
/// </summary>
public enum TasksState
{
    NotSelected,
    Selected,
    WaitingForNewTask
}
