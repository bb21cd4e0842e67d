/*
 * One tutorial message: its step, text and extra animation type, all set by the constructor.
 */
using TMPro;
using UnityEngine;

public class TutorialMessageData {
    public TutorialStep name;
    public string message;
    public AdditionalAnimationType additionalAnimationType;
    
    public TutorialMessageData(TutorialStep name, string message, AdditionalAnimationType additionalAnimationType) {
        this.name = name;
        this.message = message;
        this.additionalAnimationType = additionalAnimationType;
    }

}
