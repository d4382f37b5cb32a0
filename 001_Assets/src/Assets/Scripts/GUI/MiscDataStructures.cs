// shared small data structures; MEMOEditImageDataScript imports them statically and uses none yet
public static class MiscDataStructures
{
}
