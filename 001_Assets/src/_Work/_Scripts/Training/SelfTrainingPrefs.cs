using System;

public static class SelfTrainingPrefs
{
    /// <summary>
    /// The prefs key for the selftraining device therapist's id.
    /// </summary>
    private const string SELF_TRAINING_THERAPIST_ID = "SELF_TRAINING_THERAPIST_ID";
    /// <summary>
    /// The prefs key for the selftraining device therapist's token.
    /// </summary>
    private const string SELF_TRAINING_THERAPIST_TOKEN = "SELF_TRAINING_THERAPIST_TOKEN";

    /// <summary>
    /// Sets the selftraining therapist's data in the device prefs.
    /// </summary>
    /// <param name="therapist">The therapist user.</param>
    /// <param name="selfTrainingTherapistToken">The token.</param>
    /// <exception cref="System.Exception">If the therapist's id or <paramref name="selfTrainingTherapistToken"/> is not set.</exception>
    public static void Set(HA_User therapist, string selfTrainingTherapistToken)
    {
        // Validation runs before writing, so a failed call leaves both stored keys untouched.
        if (therapist.userID.IsUnset() || string.IsNullOrEmpty(selfTrainingTherapistToken))
        {
            throw new Exception();
        }

        HaPlayerPrefs.SetString(SELF_TRAINING_THERAPIST_ID, therapist.userID.Val);
        HaPlayerPrefs.SetString(SELF_TRAINING_THERAPIST_TOKEN, selfTrainingTherapistToken);
    }

    /// <summary>
    /// Sets the selftraining therapist's session token.
    /// </summary>
    /// <param name="selfTrainingTherapistToken">The token.</param>
    /// <exception cref="System.Exception">If <paramref name="selfTrainingTherapistToken"/> is not set.</exception>
    public static void Set(string selfTrainingTherapistToken)
    {
        if (string.IsNullOrEmpty(selfTrainingTherapistToken))
        {
            throw new Exception();
        }

        // The stored therapist id is kept as it is.
        HaPlayerPrefs.SetString(SELF_TRAINING_THERAPIST_TOKEN, selfTrainingTherapistToken);
    }

    /// <summary>
    /// Gets the saved selftraining therapist's session token.
    /// </summary>
    public static string GetSelfTrainingTherapistToken()
    {
        return HaPlayerPrefs.GetString(SELF_TRAINING_THERAPIST_TOKEN);
    }

    /// <summary>
    /// Deletes (unsets) the selftraining therapist info from the device prefs.
    /// </summary>
    public static void Unset()
    {
        HaPlayerPrefs.DeleteKey(SELF_TRAINING_THERAPIST_ID);
        HaPlayerPrefs.DeleteKey(SELF_TRAINING_THERAPIST_TOKEN);
    }

    public static void HandleTherapistLogin(HA_User therapist)
    {
        // When a different therapist logs in, both keys are cleared, which ends self-training mode
        // on this device.
        if (!therapist.userID.EqualsToStrRepresentation(HaPlayerPrefs.GetString(SELF_TRAINING_THERAPIST_ID)))
        {
            Unset();
        }
    }


    /// <summary>
    /// Depends on the token alone; the stored id plays no part.
    /// </summary>
    public static bool IsSelftrainingDevice => !string.IsNullOrEmpty(GetSelfTrainingTherapistToken());

}
