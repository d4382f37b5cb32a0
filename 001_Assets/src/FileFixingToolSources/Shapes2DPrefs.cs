/*
 * Stores one pixels-per-unit value, defaulting to 100, as a ScriptableObject.
 */
using UnityEngine;

public class Shapes2DPrefs : ScriptableObject {

    public float pixelsPerUnit = 100f;
    
}
