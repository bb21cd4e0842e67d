/*
 * Saved subassembly state: time left, count created, and per-subassembly entries.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class SubassembliesData
{
    public float timeLeft;
    public int numberOfCreatedSubassemblies;
    public List<SubassemblyData> subassemblies = new List<SubassemblyData>();
}
