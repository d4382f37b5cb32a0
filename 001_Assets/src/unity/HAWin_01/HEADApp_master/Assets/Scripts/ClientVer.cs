/*
 * Builds the client version string once, from a fixed prefix, the branding API name and a platform
 * suffix.
 */
using UnityEngine;

public static class ClientVer {
	public static readonly string v = "HA-2023-09-13-branding" + HABranding.NameForAPICalls + "-win";
}
