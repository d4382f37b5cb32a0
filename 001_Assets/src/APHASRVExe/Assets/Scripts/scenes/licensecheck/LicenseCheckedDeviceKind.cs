/*
 * AutoDetect always returns LicenseCheckedDeviceKind.WidowsExe and does not inspect the running
 * platform.
 */
using UnityEngine;

public static class LicenseCheckedDeviceKindHelpers {
        public static LicenseCheckedDeviceKind AutoDetect() {
		               return LicenseCheckedDeviceKind.WidowsExe;
	}
}
