using System;

/// <summary>
/// Wraps an ID string and compares it ordinally, ignoring case. The hash uses the same rule, so IDs
/// differing only in case collide as dictionary keys.
/// </summary>
public class HA_DataID: IEquatable<HA_DataID> {

	private string val;
	public string Val => val;

	public HA_DataID() {
		val = string.Empty;
		
	} // end of HA_DataID constructor

	
	public bool IsSet()
	{
		return !String.IsNullOrEmpty(val);
	} // end of IsSet()

	
	public bool IsUnset()
	{
		return String.IsNullOrEmpty(val);
	} // end of IsUnset()

	
	public HA_DataID(LitJson.JsonData json,string fieldName){

		// A JSON null can leave val null. ToJsonValue and GetHashCode treat that as empty, but
		// GetShortUserID would throw.
		val = (string) json[fieldName]; 
		
	} // end of HA_DataID constructor


	public HA_DataID(string idString){

		val = idString ?? string.Empty;

	} // end of HA_DataID constructor


	public HA_DataID(LitJson.JsonData singleIDStringInJson){

		val = (string) singleIDStringInJson; 
		
	} // end of HA_DataID constructor

	
	public string ToJsonValue()
	{
		if (val == null) {
			return "";
		}
		else {
			return val;
		}
	} // end of ToJsonValue()

	
	public override bool Equals(Object obj)
	{
		// The types must match exactly, so a subclass instance never equals a base instance here.
		if (obj == null || GetType() != obj.GetType()) {
			return false;
		}

		var other = (HA_DataID) obj;
		return String.Equals(val, other.val, StringComparison.OrdinalIgnoreCase);

	} // end of Equals()


	public override int GetHashCode()
	{
		return StringComparer.OrdinalIgnoreCase.GetHashCode(val ?? string.Empty);

	} // end of GetHashCode()


	public static bool operator == (HA_DataID x, HA_DataID y)
	{
		if (x is null && y is null) {
			return true;
		}

		if (x is null || y is null) {
			return false;
		}

		return String.Equals(x.val, y.val, StringComparison.OrdinalIgnoreCase);

	} // end of ==()


	public static bool operator != (HA_DataID x, HA_DataID y)
	{
		if (x is null && y is null) {
			return false;
		}

		if (x is null || y is null) {
			return true;
		}

		return !String.Equals (x.val, y.val, StringComparison.OrdinalIgnoreCase);

	} // end of !=()


	public bool Equals(HA_DataID other)
	{
		if (other is null) {
			return false;
		}

		return String.Equals(val, other.val, StringComparison.OrdinalIgnoreCase);

	} // end of Equals()


	public string GetShortUserID()
	{
		// Returns the last four characters, e.g. "abcdef12" gives "ef12"; shorter IDs are returned
		// whole.
		if (val.Length < 4) {
			return val;
		}
		else {
			return val.Substring(startIndex: val.Length - 4);
		}
	} // end of GetShortUserID()


	public string ToFilenamePart()
	{
		return val;

	} // end of ToFilenamePart()

	public bool EqualsToStrRepresentation(string other)
	{
		return String.Equals (val, other, StringComparison.OrdinalIgnoreCase);
		
	} // end of EqualsToStrRepresentation()

	
} // end of class HA_DataID
