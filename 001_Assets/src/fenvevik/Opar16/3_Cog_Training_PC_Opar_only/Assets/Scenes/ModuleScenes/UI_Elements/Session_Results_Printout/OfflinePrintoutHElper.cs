/// <summary>
/// Declares an empty class with no members and no behaviour.
/// </summary>
public class OfflinePrintoutHElper
{
}
