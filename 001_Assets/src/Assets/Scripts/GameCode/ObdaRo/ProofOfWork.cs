/*
 * Solves proof-of-work challenges inside a Unity coroutine and hands the answers back through a
 * callback. SolveChallenge reads up to three kinds of task from the challenge JSON: discrete
 * logarithms, hash nonces that must give a set number of leading zero bits under four hash
 * algorithms, and prime factorization. Each section present fills the matching field of a
 * ProofOfWorkResponseHelper. One counter shared by all stages makes the coroutine yield every 2046
 * steps, so the game's frames keep running. The helper's static constructor registers a LitJson
 * exporter that writes every field as an array, even for a section that was absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using LitJson;
using ScottGarland;
using UnityEngine;

namespace ObdaRo {
	public static class ProofOfWork {
		public class ProofOfWorkResponseHelper {
			public string[] DiscreteLog;
			public string[] sha256;
			public string[] sha1;
			public string[] md5;
			public string[] ripemd160;
			public string[,] Primes;
			
			/// <summary>
			/// The static constructor runs before the first instance is created, so the exporter is
			/// registered before any result can be serialized. A null field is written as an empty
			/// JSON array.
			/// </summary>
			static ProofOfWorkResponseHelper() {
				JsonMapper.RegisterExporter<ProofOfWorkResponseHelper>(delegate(ProofOfWorkResponseHelper resp, JsonWriter writer) {
					writer.WriteObjectStart();
					
					writer.WritePropertyName("DiscreteLog");
					writer.WriteArrayStart(); foreach (var val in resp.DiscreteLog ?? new string[0])	writer.Write(val); writer.WriteArrayEnd();
					
					writer.WritePropertyName("sha256");
					writer.WriteArrayStart(); foreach (var val in resp.sha256 ?? new string[0])	writer.Write(val); writer.WriteArrayEnd();
					
					writer.WritePropertyName("sha1");
					writer.WriteArrayStart(); foreach (var val in resp.sha1 ?? new string[0])	writer.Write(val); writer.WriteArrayEnd();
					
					writer.WritePropertyName("md5");
					writer.WriteArrayStart(); foreach (var val in resp.md5 ?? new string[0])		writer.Write(val); writer.WriteArrayEnd();
					
					writer.WritePropertyName("ripemd160");
					writer.WriteArrayStart(); foreach (var val in resp.ripemd160 ?? new string[0]) writer.Write(val); writer.WriteArrayEnd();
					
					writer.WritePropertyName("Primes");
					writer.WriteArrayStart();
					// Primes is rectangular, and its unused slots are null, so each row becomes an
					// inner array of only the filled slots. For example, a row holding factors 2,
					// 2 and 3 is written as ["2","2","3"].
					for (var i = 0; resp.Primes != null && i < resp.Primes.GetLength(0); ++i) {
						writer.WriteArrayStart();
						for (var j = 0; j < resp.Primes.GetLength(1); ++j) {
							var val = resp.Primes[i, j];
							if (val != null)	writer.Write(val);
						}
						writer.WriteArrayEnd();
					}
					writer.WriteArrayEnd();
					
					writer.WriteObjectEnd();
				});
			}
		}
		
		/// <summary>
		/// Small primes for trial division, plus 30, which is the step of the divisor wheel.
		/// </summary>
		static readonly BigInteger BI_1 = new BigInteger(1);
		static readonly BigInteger BI_2 = new BigInteger(2);
		static readonly BigInteger BI_3 = new BigInteger(3);
		static readonly BigInteger BI_5 = new BigInteger(5);
		static readonly BigInteger BI_7 = new BigInteger(7);
		static readonly BigInteger BI_11 = new BigInteger(11);
		static readonly BigInteger BI_13 = new BigInteger(13);
		static readonly BigInteger BI_17 = new BigInteger(17);
		static readonly BigInteger BI_19 = new BigInteger(19);
		static readonly BigInteger BI_23 = new BigInteger(23);
		static readonly BigInteger BI_29 = new BigInteger(29);
		static readonly BigInteger BI_30 = new BigInteger(30);
		static readonly BigInteger BI_31 = new BigInteger(31);
		
		/// <summary>
		/// Checks that the first n bits of b, read most significant first, are zero. Whole zero
		/// bytes are consumed first. The remaining 1 to 7 bits are then tested by requiring the
		/// next byte to be at most a mask of its low bits. Example with n=12: b[0] must be 0 and
		/// b[1] must be at most 0x0F.
		/// </summary>
		static bool ByteArrayStrartsWithNZeroBits(byte[] b, int n) {
			var i = 0;
			while (n >= 8) {
				if (b[i++] != 0)	return false;
				n -= 8;
			}
			if (n <= 0)			return true;
			byte mask = 0;
			switch (n) {
				case 1: mask = 0x7F; break;
				case 2: mask = 0x3F; break;
				case 3: mask = 0x1F; break;
				case 4: mask = 0x0F; break;
				case 5: mask = 0x07; break;
				case 6: mask = 0x03; break;
				case 7: mask = 0x01; break;
			}
			return b[i] <= mask;
		}
		
		/// <summary>
		/// A trial-division primality test. Values up to 31 are looked up directly, so 0 and 1
		/// count as not prime. Larger values are rejected if divisible by 2 through 29. They are
		/// then tested against 30k+r for r in 1, 7, 11, 13, 17, 19, 23 and 29, the only residues
		/// coprime to 30. The test stops once the square of the block start exceeds n.
		/// </summary>
		static bool BigIntIsPrime(BigInteger n) {
			if (n <= BI_31) return n == BI_2 || n == BI_3 || n == BI_5 || n == BI_7 || n == BI_11 || n == BI_13 || n == BI_17 || n == BI_19 || n == BI_23 || n == BI_29 || n == BI_31;
			
			if (n.IsEven						||
				((n % BI_5).IsZero)				||
				((n % BI_3).IsZero)				||
				((n % BI_7).IsZero)				||
				((n % BI_11).IsZero)				||
				((n % BI_13).IsZero)				||
				((n % BI_17).IsZero)				||
				((n % BI_19).IsZero)				||
				((n % BI_23).IsZero)				||
				((n % BI_29).IsZero))			return false;
			// The first block tests 31, 37, 41, 43, 47, 49, 53 and 59.
			var i = BI_30;
			while (i * i <= n) {
				if ((n % (i +  1)).IsZero)		return false;
				if ((n % (i +  7)).IsZero)		return false;
				if ((n % (i + 11)).IsZero)		return false;
				if ((n % (i + 13)).IsZero)		return false;
				if ((n % (i + 17)).IsZero)		return false;
				if ((n % (i + 19)).IsZero)		return false;
				if ((n % (i + 23)).IsZero)		return false;
				if ((n % (i + 29)).IsZero)		return false;
				i += BI_30;
			}
			return true;
		}
		
		
		public static IEnumerator SolveChallenge(JsonData challengeJson, Action<ProofOfWorkResponseHelper> callback) {
			var output = new ProofOfWorkResponseHelper();
			// Counts work steps across every stage. At each multiple of 2046 the coroutine yields
			// for one frame.
			var inaccurateCounter = 1;
			
			if (challengeJson.Keys.Contains("DiscreteLog")) {
				var dlJson = challengeJson["DiscreteLog"];
				var bsJson = dlJson["bs"];
				var msJson = dlJson["ms"];
				var vsJson = dlJson["vs"];
				output.DiscreteLog = new string[bsJson.Count];
				for (var i = 0; i < bsJson.Count; ++i) {
					var b  = JSON.GetBigInt (bsJson, i);
					var m  = JSON.GetBigInt (msJson, i);
					var v  = JSON.GetBigInt (vsJson, i);
					// Finds the smallest z of at least 1 with b^z mod m == v, by repeated
					// multiplication. bi holds b^z itself, and only the comparison takes the
					// remainder. Example with b=3, m=7, v=6: 3 mod 7 is 3, 9 mod 7 is 2, 27 mod 7
					// is 6, so z=3.
					var z  = BI_1;
					var bi = b;
					while ((bi % m) != v) {
						if (inaccurateCounter++ % 2046 == 0)	yield return null;
						bi *= b;
						++z;
					}
					output.DiscreteLog[i] = z.ToString();
				}
			}
			
			var hashAlgos = new [] {"sha256", "sha1", "md5", "ripemd160"};
			for (var algoIdx = 0; algoIdx < hashAlgos.Length; ++algoIdx) {
				var algo = hashAlgos[algoIdx];
				if (!challengeJson.Keys.Contains(algo))	continue;
				
				var nsJson  = challengeJson[algo]["ns"];
				var pfsJson = challengeJson[algo]["Prefixes"];
				switch (algo) {
					case "sha256":	output.sha256	= new string[pfsJson.Count];	break;
					case "sha1":	output.sha1		= new string[pfsJson.Count];	break;
					case "md5":		output.md5		= new string[pfsJson.Count];	break;
					case "ripemd160":output.ripemd160=new string[pfsJson.Count];	break;
				}
				HashAlgorithm ha = null;
				switch (algo) {
					case "sha256":	ha = new SHA256CryptoServiceProvider();			break;
					case "sha1":	ha = new SHA1CryptoServiceProvider();			break;
					case "md5":		ha = new MD5CryptoServiceProvider();			break;
					case "ripemd160":ha = new RIPEMD160Managed();					break;
				}
				for (var i = 0; i < pfsJson.Count; ++i) {
					var prefix  = ByteTools.HexStr2ByteArr((string) pfsJson[i], 16);
					var reqZero = (int) nsJson[i];
					// The decoded prefix data fills the first sufSize bytes, and the last 16 bytes
					// are room for the nonce. Each hash covers the data plus the first curNonc
					// nonce bytes.
					var curSize = prefix.Length;
					var sufSize = curSize - 16;		// there should always be having 16 bytes because the prefix thus the nonces are 128 bits long
					var curNonc = 0;
					var worked = false;
					while (!worked) {
						// The nonce grows by one byte on each pass of this loop, starting at one
						// byte. The buffer grows only when the nonce would run past its end.
						if (++curNonc + sufSize > curSize) {
							curSize += 16;			// if there is no more room for increasing the end of the byte array for hash, then increase it by 16 bytes
							Array.Resize(ref prefix, curSize);
						}
						Array.Clear(prefix, sufSize, curNonc);	// cleaning the end of the byte array, because if the current nonce doesn't work, then we have to try the next. The effects of the last failed hashes should be cleaned out from it
						while (true) {
							if (inaccurateCounter++ % 2046 == 0) yield return null;
							if (worked = ByteArrayStrartsWithNZeroBits(ha.ComputeHash(prefix, 0, sufSize + curNonc), reqZero))	break;	// doing the hashing
							int z;
							// The nonce is counted little-endian, with the first nonce byte least
							// significant. z reaches the end only when every byte has wrapped to
							// 0, meaning all values of this length were tried: 256 for one byte,
							// 65536 for two.
							for (z = sufSize; z < sufSize + curNonc && ++prefix[z] == 0; ++z);	// don't forget to carry!
							if (z >= sufSize + curNonc)		break;
						}
						// From here on either worked is true or we only have to break out from the while (!worked), because the byte array is at its max value like N * 0xFF
					}
					// Only the nonce bytes are returned as hex, not the prefix.
					switch (algo) {
						case "sha256":	output.sha256[i]	= ByteTools.ByteArr2HexStr(prefix, sufSize, curNonc);	break;
						case "sha1":	output.sha1[i]		= ByteTools.ByteArr2HexStr(prefix, sufSize, curNonc);	break;
						case "md5":		output.md5[i]		= ByteTools.ByteArr2HexStr(prefix, sufSize, curNonc);	break;
						case "ripemd160":output.ripemd160[i]= ByteTools.ByteArr2HexStr(prefix, sufSize, curNonc);	break;
					}
				}
			}
			
			if (challengeJson.Keys.Contains("Primes")) {
				var nsJson = challengeJson["Primes"];
				// Each number gets a row of 30 slots, one per prime factor with repeats.
				output.Primes = new string[nsJson.Count, 30];
				for (var nsIdx = 0; nsIdx < nsJson.Count; ++nsIdx) {
					var n = JSON.GetBigInt(nsJson, nsIdx);
					var idx = 0;
					// Halving first leaves only odd candidates for the loop below.
					while (n.IsEven) {
						output.Primes[nsIdx, idx++] = "2";
						n /= BI_2;
					}
					// Odd candidates from 3 upward are tested with BigIntIsPrime. Each prime found
					// is divided out as often as it divides, until n reaches 1. Example with 60:
					// the factors are 2, 2, 3 and 5.
					for (var num = new BigInteger(3); n > 1; num += BI_2) {
						if (inaccurateCounter++ % 2046 == 0)	yield return null;
						if (!BigIntIsPrime(num))	continue;
						while ((n % num).IsZero) {
							output.Primes[nsIdx, idx++] = num.ToString();
							n /= num;
						}
					}
				}
			}
            // Runs once, after every section has been solved; fields for sections absent from
            // challengeJson stay null.
            callback(output);
		}
	}
}
