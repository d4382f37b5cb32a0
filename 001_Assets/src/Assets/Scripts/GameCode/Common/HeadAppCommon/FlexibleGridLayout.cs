// Stand-in for the free "FlexibleGridLayout" layout-group script (grid with a fixed number of rows); nothing is laid out here.
using UnityEngine;

public class FlexibleGridLayout : MonoBehaviour
{
    public int rows = 1;
}
