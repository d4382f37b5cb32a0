/*
 * Holds the patient user code, session start time and device kind of another device's license
 * session; all three are set once through the constructor and are read-only from outside.
 */
using System;

//data-class
public class OtherDeviceBlockingLicense {
	public string PatientUserCode { get; private set; }
	public DateTime SessionStartDT { get; private set; }
	public LicenseCheckedDeviceKind DeviceKind { get; private set; }
	public OtherDeviceBlockingLicense(string patientUserCode, DateTime sessionStartDT, LicenseCheckedDeviceKind deviceKind) {
		PatientUserCode = patientUserCode;
		SessionStartDT = sessionStartDT;
		DeviceKind = deviceKind;
	}

}
