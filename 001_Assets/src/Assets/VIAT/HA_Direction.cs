// Running direction of the VIAT items, as stored in HA_VIAT_Param.Direction (-1 there means: from the patient's neglect side).
public enum HA_Direction
{
    dRight = 0,
    dLeft = 1
}
