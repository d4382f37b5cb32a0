using UnityEngine;

// A VIPL drop place (source place or time slot): the appointment lying on it and, for a time slot, its hours as O/X pattern.
public class VIPLPlaceholderHelper : MonoBehaviour
{
    public VIPL_Task AttachedTask;
    public string timeOX;
}
