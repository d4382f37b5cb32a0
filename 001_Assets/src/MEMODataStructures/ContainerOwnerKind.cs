namespace MEMODataStructures
{
    // who owns an album: the patient, a therapist (for all own patients) or EvnoRio (public albums)
    public enum ContainerOwnerKind { Unknown, Patient, Therapist, EvnoRio }
}
