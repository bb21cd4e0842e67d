/*
 * Holds the tasks to choose from, the selected task and its state, four counters and two times,
 * all as plain public fields with no logic.
 */
using System;
using System.Collections.Generic;

public class TasksData
{
    /// <summary>
    /// Null until the first tasks are created.
    /// </summary>
    public List<Task> tasksToSelectFrom;
    public Task selectedTask;
    public TasksState state;
    public int numberOfCarsBuilt;
    public int numberOfWorkersToTrain;
    public int numberOfBuildingsToUpgrade;
    public int numberOfTaps;
    public DateTime timeWhenNewTasksWillBeAvailable;
    public DateTime timeWhenTasksWereCreated;
}
