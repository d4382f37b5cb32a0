/*
 * Finds, downloads, verifies and launches an installer update. StartSelfUpdateChecking starts a
 * coroutine that reads the update description; if an update exists, DownloadSelfUpdates reuses a
 * verified installer already in the temp folder or fetches its parts, checks each part's RSA
 * signature, joins them and checks the complete signature. Only then are path, arguments and
 * execution type stored in static fields, which the ready check, the offer check and
 * StartUpdateInstaller read. A player-prefs flag hides the offer until the installer is started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

using static ObdaRo.General;

public static class SelfUpdater {
    // Call this to start the updater process.
    public static void StartUpdateInstaller() {
        // Clearing the hide flag first means ShouldShowAgressiveUpdateOffer shows the offer again
        // while an installer is still ready.
        HaPlayerPrefs.SetBool(HIDE_AGRESSIVE_SELF_UPDATE_OFFER, false);
        if (executionType == UpdateExecutionType.NoOverride)
            executionType = UpdateExecutionType.RunExecutable;
        
        switch (executionType) {
            case UpdateExecutionType.RunExecutable:
                if (String.IsNullOrEmpty(UpdateInstallerArgs))
                    Process.Start(UpdateInstallerFilepath);
                else
                    Process.Start(UpdateInstallerFilepath, UpdateInstallerArgs);
                break;
            case UpdateExecutionType.OpenLocalFileUrl:
                Application.OpenURL("file://" + UpdateInstallerFilepath);
                break;
            default:
                Debug.LogErrorFormat("Error: SelfUpdater.StartUpdateInstaller() bad executionType: {0}", executionType.ToString());
                break;
        }
    }
    
    /// <summary>
    /// True only when an installer has been stored after verification and the user has not chosen
    /// to skip it.
    /// </summary>
    public static bool ShouldShowAgressiveUpdateOffer() {
        return (SelfUpdateIsReadyForInstall()) &&
               (!HaPlayerPrefs.GetBoolDefaultToFalse(HIDE_AGRESSIVE_SELF_UPDATE_OFFER));
    }
    
    /// <summary>
    /// Readiness rests solely on the stored path, which DownloadSelfUpdates sets only after the
    /// complete signature check passes.
    /// </summary>
    public static bool SelfUpdateIsReadyForInstall() {
        return ((!String.IsNullOrEmpty(UpdateInstallerFilepath)));
    }
    
    public static void UserWantsToSkipUpdate() {
        HaPlayerPrefs.SetBool(HIDE_AGRESSIVE_SELF_UPDATE_OFFER, true);
    }
    
    /// <summary>
    /// Appends the files prefix.0000, prefix.0001 and so on from partBasePath into dstPath in
    /// order, feeding every byte into one SHA-256 so the digest covers the joined file, then passes
    /// it to callback. One frame is yielded per part; with 3 parts and prefix "upd" it reads
    /// upd.0000 to upd.0002.
    /// </summary>
    private static IEnumerator ConcatAndSHA256HashFile(string dstPath, string partBasePath, string partFilenamePrefix, int noParts, Action<byte[]> callback) {
        var sha256 = System.Security.Cryptography.SHA256.Create();
        using (Stream destStream = File.Open(dstPath, FileMode.Create)) {
            for (int partNo = 0; (partNo < noParts); partNo++) {
                yield return null;
                string oneSubfilename = String.Format("{0}.{1:D4}", partFilenamePrefix, partNo);
                using( Stream sourceStream = File.OpenRead(Path.Combine(partBasePath, oneSubfilename))) {
                    const int bufferSize = 64 * 1024;
                    byte[] buffer = new byte[bufferSize];
                    int bytesRead;
                    while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0) {
                        sha256.TransformBlock(buffer, 0, bytesRead, null, 0);
                        destStream.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
        
        byte[] empty = new byte[1];
        // A zero-length final block closes the hash without adding data; the one-byte array only
        // fills the argument.
        sha256.TransformFinalBlock(empty, 0, 0);
        callback(sha256.Hash);
    }
    /// <summary>
    /// A part whose local copy IsFileRsaSigOk accepts is kept; any other part is downloaded from
    /// the base URL plus a four-digit suffix, so part 7 comes from base + ".0007", and its digest
    /// is checked against that part's signature. The first failed download or bad signature reports
    /// false and stops; with zero parts true is reported at once.
    /// </summary>
    private static IEnumerator DownloadSelfUpdateParts(ReadSelfUpdateResult selfUpdateInfos, Action<bool> callback) {
        for (int partNo = 0; (partNo < selfUpdateInfos.NumUpdateInstallerParts()); partNo++) {
            string oneSubfilename = String.Format("{0}.{1:D4}", selfUpdateInfos.InstallerLocalFilename, partNo);
            string oneSubfilepath = Path.Combine(Path.GetTempPath(), oneSubfilename);
            bool sigWasGood = false;
            // The delegate writes into the local, which is read only after the nested coroutine
            // has finished.
            yield return SigCheckTools.IsFileRsaSigOk(oneSubfilepath, selfUpdateInfos.UpdateInstallerPartRSA_PKCS15s[partNo],
                delegate(bool sigGood) {
                    sigWasGood = sigGood;
                }
            );
            if (sigWasGood) {
                Debug.LogFormat("Part {0} aldready good in SelfUpdater.DownloadSelfUpdateParts().", partNo);
                continue;
            }
            string urlForDownload = selfUpdateInfos.UpdateInstallerPartsBaseUrl + String.Format(".{0:d4}", partNo);
            string subfilename = String.Format("{0}.{1:D4}", selfUpdateInfos.InstallerLocalFilename, partNo);
            string subfilepath = Path.Combine(Path.GetTempPath(), subfilename);
            bool downloadSuccess = false;
            byte[] sha256OfDownload = null;
            Debug.LogFormat("About to download part {0} in SelfUpdater.DownloadSelfUpdateParts().", partNo);
            yield return DownloadAndSHA256HashFile(urlForDownload, subfilepath,
                delegate(bool _downloadSuccess, byte[] _sha256OfDownload) {
                    downloadSuccess = _downloadSuccess;
                    sha256OfDownload = _sha256OfDownload;
                }
            );
            if (!downloadSuccess) {
                Debug.LogFormat("Error: download {0} failed in SelfUpdater.DownloadSelfUpdateParts().", urlForDownload);
                callback(false);
                yield break;
            }
            
            bool signatureGood = false;
            // The signature is checked against the digest DownloadAndSHA256HashFile returned, not
            // against a re-read of the file.
            yield return SigCheckTools.VerifyRSASig(sha256OfDownload, selfUpdateInfos.UpdateInstallerPartRSA_PKCS15s[partNo],
                delegate(bool _signatureGood) {
                    signatureGood = _signatureGood;
                }
            );
            
            if (!signatureGood) {
                Debug.LogFormat("Error: bad part signature {0} in SelfUpdater.DownloadSelfUpdateParts().", partNo);
                callback(false);
                yield break;
            }
        }
        callback(true);
        yield break;
    }
    
    private static IEnumerator DownloadSelfUpdates(ReadSelfUpdateResult selfUpdateInfos) {
        // Await one round so the app can finish previous process (and maybe shut down).
        yield return null;
        
        // The complete updater installer is one single file with a different name than the local URL parts, so don't use DownloadComplexNetworkFile() for it.
        string completeUpdateInstallerPath = Path.Combine(Path.GetTempPath(), selfUpdateInfos.InstallerLocalFilename);
        bool completeInstallerSigGood = false;
        // A complete installer left in the temp folder whose signature still verifies skips every
        // download.
        yield return SigCheckTools.IsFileRsaSigOk(completeUpdateInstallerPath, selfUpdateInfos.UpdateInstallerRSA_PKCS15,
            delegate(bool sigGood) {
                completeInstallerSigGood = sigGood;
            }
        );
        if (!completeInstallerSigGood) {
            bool allPartsDownloaded = false;
            yield return DownloadSelfUpdateParts(selfUpdateInfos,
                delegate(bool _allPartsDownloaded) {
                    allPartsDownloaded = _allPartsDownloaded;
                }
            );
            if (!allPartsDownloaded)
                yield break;
        
            byte[] completeInstallerHash = null;
            Debug.LogFormat("Running ConcatAndSHA256HashFile() in SelfUpdater.DownloadSelfUpdates().");
            yield return ConcatAndSHA256HashFile(completeUpdateInstallerPath, Path.GetTempPath(),
                selfUpdateInfos.InstallerLocalFilename, selfUpdateInfos.NumUpdateInstallerParts(),
                delegate(Byte[] hash) {
                    completeInstallerHash = hash;
                }
            );
            // If the callback never supplied a digest, the update is abandoned without storing
            // anything.
            if (completeInstallerHash == null) {
                Debug.LogFormat("Error: ConcatAndSHA256HashFile() failed in SelfUpdater.DownloadSelfUpdates().");
                yield break;
            }
            yield return SigCheckTools.VerifyRSASig(completeInstallerHash, selfUpdateInfos.UpdateInstallerRSA_PKCS15,
                delegate(bool _signatureGood) {
                    completeInstallerSigGood = _signatureGood;
                }
            );
        }
        // Reached from both the reuse path and the download path; a failed check leaves the
        // installer unregistered.
        if (!completeInstallerSigGood) {
            Debug.LogFormat("Error: bad complete signature in SelfUpdater.DownloadSelfUpdates().");
            yield break;
        }
        // These assignments make the update ready; UpdateInstallerFilepath is what
        // SelfUpdateIsReadyForInstall tests.
        UpdateInstallerArgs = selfUpdateInfos.UpdateInstallerCmndlineArgs;
        UpdateInstallerFilepath = completeUpdateInstallerPath;
        executionType = selfUpdateInfos.UpdateExecutionType;
        Debug.LogFormat("SelfUpdater.DownloadSelfUpdates() update is ready for install {0}", completeUpdateInstallerPath);
    }
    
    public static void StartSelfUpdateChecking(MonoBehaviour coroutineStarter) {
        // UpdateSearchStarted is only ever set to true, so checking runs once per process even if
        // it finds nothing or fails.
        if (UpdateSearchStarted)
            return;
        UpdateSearchStarted = true;

        // Both coroutines run on coroutineStarter, so disabling or destroying it stops the check
        // or download.
        coroutineStarter.StartCoroutine(ObdaRo.General.ReadSelfUpdateUrl( 
                delegate(ReadSelfUpdateResult selfUpdateInfos) {
                    if (!selfUpdateInfos.UpdateAvailable) {
                        Debug.Log("SelfUpdater.StartSelfUpdateChecking() found no update.");
                        return;
                    }
                    coroutineStarter.StartCoroutine(DownloadSelfUpdates(selfUpdateInfos));
                }
            )
        );
    }
    
    /// <summary>
    /// Set from the update description once the installer is verified; StartUpdateInstaller treats
    /// NoOverride as RunExecutable.
    /// </summary>
    private static UpdateExecutionType executionType = UpdateExecutionType.NoOverride;
    public enum UpdateExecutionType {
        NoOverride = 0,         // Download URL in HAContentProvider.instance.HAUpdateIniUrl (or relative to it) must determine execution type.
        RunExecutable = 1,      // incompatible to "silent", execute UpdateInstallerFilepath executable as a separate process.
        OpenLocalFileUrl = 2,   // Open a local file URL (like a WebGL or WebPlayer installer).
    };
    
    private static string UpdateInstallerFilepath = "";        // Path to downloaded updater.
    private static string UpdateInstallerArgs = "";            // If empty, the updater executable will be called without arguments (non-silent on windows).
    
    /// <summary>
    /// Player-prefs key for the flag set by UserWantsToSkipUpdate and cleared by
    /// StartUpdateInstaller.
    /// </summary>
    private const string HIDE_AGRESSIVE_SELF_UPDATE_OFFER = "HideAgressiveSelfUpdateOffer";
    private static bool UpdateSearchStarted = false;
}
