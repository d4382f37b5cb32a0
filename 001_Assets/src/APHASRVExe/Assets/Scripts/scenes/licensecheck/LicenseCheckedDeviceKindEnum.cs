// The kind of device a licence was checked on (WidowsExe: the Windows desktop player).
public enum LicenseCheckedDeviceKind { WidowsExe, MacApp, LinuxExe, AndroidApp, IOSApp, WebGL }
