/*
 * Stores users with lookup by email or ID and replace-by-ID, and sorts a therapist's patients into
 * license, at-home and out-of-therapy counts, which the counter attaches to the therapist once
 * every patient has been counted.
 */
using System;
using System.Collections.Generic;

public class HA_User_Container {
	public List<HA_User> hA_Users = new List<HA_User> ();

	private void SetSaved() {
		foreach (HA_User user in hA_Users)
			user.SetSaved ();
	}

	public HA_User FindUserByEmail (string aUserEmail) {
		// Stored emails are compared as they stand, so one matches only if it is already trimmed
		// and lowercase.
		aUserEmail = aUserEmail.Trim ().ToLower ();
		if (hA_Users != null && hA_Users.Count > 0) {
			foreach (HA_User user in hA_Users) {
				if (user.userEmail == aUserEmail)
					return user;
			}
		}
		return null;
	}

	public HA_User FindUserByID (HA_DataID aUserID) {
		if (aUserID == null)
			return null;
		
		if (hA_Users != null && hA_Users.Count > 0) {
			foreach (HA_User user in hA_Users) {
				if (user.userID == aUserID)
					return user;
			}
		}
		return null;
	}

	public void AddOrReplaceByID(HA_User u)
	{
		if (u == null) return;
		// Leaves exactly one user with this ID, placed at the end of the list.
		hA_Users.RemoveAll(userInList => u.userID == userInList.userID);
		hA_Users.Add(u);
	}

	public void Clear() {
		hA_Users.Clear();
	}
}

public class TherapistPatientCounters {

	public int TotalCount { get; private set; }
	public int UsingLicense { get; private set; }
	public int OutOfTherapy { get; private set; }
	public int AtHome { get; private set; }

	public TherapistPatientCounters(List<HA_User> patients, HA_User therapist)
	{
		// A wrong user kind here or in the patient list throws before the therapist's counters are
		// replaced.
		if (therapist.userKind != HA_UserKind.ukTherapist)
			throw new Exception ();

		UsingLicense = 0;
		OutOfTherapy = 0;
		AtHome = 0;
		TotalCount = 0;

		DateTime tonow = DateTime.Now;
		foreach (var item in patients)
		{
			if (item.userKind != HA_UserKind.ukPatient)
				throw new Exception ();
			TotalCount++;
			if (item.UserPaymentType == HA_User.PaymentType.Paid)
			{
				if (therapist.SubscriptionCoverage == SubscriptionCoverage.PatientAtClinicAndHome
					&& item.LastTrainingSessionCoveredByTherapist.AddDays (HA_User.PAT_OUT_OF_THERAPY_DURATION) >= tonow) {
					UsingLicense++;
				} else {
					AtHome++;
				}
			}
			else {
				if (item.PatientIsOutTherapy())
					OutOfTherapy++;
				else
					UsingLicense++;
			}
		}

		therapist.PatientCounters = this;
	}
}
