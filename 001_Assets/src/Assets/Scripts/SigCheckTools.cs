using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Checks SHA-256 RSA PKCS#1 v1.5 signatures against a fixed list of public keys. A signature
/// passes if any one of the keys accepts it.
/// </summary>
public class SigCheckTools {
    private static List<RSAParameters> rsaPubKeys;
    static SigCheckTools() {
        rsaPubKeys = new List<RSAParameters>();
        // default testing signature check key
        var key0 = new RSAParameters();
        key0.Exponent = new byte[] { 1, 0, 1 };
        key0.Modulus = new byte[257]; // placeholder: 2048-bit public key modulus
        rsaPubKeys.Add(key0);

        // default keyset test production key
        var key1 = new RSAParameters();
        key1.Exponent = new byte[] { 1, 0, 1 };
        key1.Modulus = new byte[257]; // placeholder: 2048-bit public key modulus
        rsaPubKeys.Add(key1);

        // custom keyset test production key
        var key2 = new RSAParameters();
        key2.Exponent = new byte[] { 1, 0, 1 };
        key2.Modulus = new byte[257]; // placeholder: 2048-bit public key modulus
        rsaPubKeys.Add(key2);

        // custom keyset preproduction key
        var key3 = new RSAParameters();
        key3.Exponent = new byte[] { 1, 0, 1 };
        key3.Modulus = new byte[257]; // placeholder: 2048-bit public key modulus
        rsaPubKeys.Add(key3);

        // custom keyset development key
        var key4 = new RSAParameters();
        key4.Exponent = new byte[] { 1, 0, 1 };
        key4.Modulus = new byte[257]; // placeholder: 2048-bit public key modulus
        rsaPubKeys.Add(key4);

    }

    /// <summary>
    /// Coroutine that yields around each key so the work is spread over frames. The callback runs
    /// once: true at the first key that verifies, otherwise false. The first argument must already
    /// be a SHA-256 digest, not the raw data.
    /// </summary>
    public static IEnumerator VerifyRSASig(byte[] hashOfDataToBeVerified, byte[] rsaPkcs15Sig, System.Action<bool> callback) {
        foreach (var key in rsaPubKeys) {
	        yield return null;
	        bool ok = VerifyWithKey(key, hashOfDataToBeVerified, rsaPkcs15Sig);
	        yield return null;
	        if (ok) {
	            callback(true);
	            yield break;
	        }
        }
        callback(false);
    }

    // A key that cannot be used (such as a placeholder) verifies nothing.
    static bool VerifyWithKey(RSAParameters key, byte[] hash, byte[] sig) {
        if (hash == null || sig == null) return false;
        try {
	        using (var rsa = new RSACryptoServiceProvider()) {
	            rsa.ImportParameters(key);
	            var RSADeformatter = new RSAPKCS1SignatureDeformatter(rsa);
	            RSADeformatter.SetHashAlgorithm("SHA256");
	            return RSADeformatter.VerifySignature(hash, sig);
	        }
        } catch (CryptographicException) {
            return false;
        } catch (System.ArithmeticException) {
            return false;
        }
    }

    /// <summary>
    /// Hashes the whole file with SHA-256, then checks the signature. Any failure to open or read
    /// the file reports false.
    /// </summary>
    public static IEnumerator IsFileRsaSigOk(string filePath, byte[] rsaPkcs15Sig, System.Action<bool> callback) {
    	yield return null;
    	byte[] hashValue;
    	try {
            using (FileStream fs = File.OpenRead(filePath)) {
                using (SHA256 sha = SHA256.Create()) {
                    hashValue = sha.ComputeHash(fs); 
                }
            }
        } catch {
            callback(false);
            yield break;
        }

        // Under StartCoroutine, Unity runs the nested check to the end before this one resumes.
        // That nested check is what calls the callback.
        yield return VerifyRSASig(hashValue, rsaPkcs15Sig, callback);
    }
}
