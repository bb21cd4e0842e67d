/*
 * Tutorial state: a skip flag and the steps already shown.
 */
using System.Collections.Generic;

public class TutorialData {
    public bool skip = false;
    public List<TutorialStep> shownTutorials = new List<TutorialStep>();
    
}
