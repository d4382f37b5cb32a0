// Side the VIAT items come in from, as stored in HA_VIAT_Param.Direction (-1 there means: from the patient's neglect side):
// dLeft (the select screen's "to right") runs them from the left to the right, dRight ("to left") the other way.
public enum HA_Direction
{
    dLeft = 0,
    dRight = 1
}
