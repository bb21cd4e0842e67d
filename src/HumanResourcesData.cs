/*
 * Plain container for worker state: employed and unemployed workers, next offer time,
 * flash-animation integers and total wages paid.
 */
using System;
using System.Collections.Generic;

public class HumanResourcesData {

    public List<Worker> employedWorkers = new List<Worker>();
    public List<Worker> notEmployedWorkers = new List<Worker>();
    public DateTime timeWhenNewWorkerOffersWillAppear = new DateTime();
    public List<int> workersForWhomFlashAnimationWasShown = new List<int>();

    public ulong alreadyPaidWages;
}
