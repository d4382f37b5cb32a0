/*
 * Holds static email and password strings, empty until set, readable from anywhere.
 */
using UnityEngine;

public static class RegisterData
{
    public static string EmailPrefillValue = "";
    public static string PasswordPrefillValue = "";
}
