using System.Text;
using HA;

/// <summary>
/// Static helpers for plain hex, the HA base-32 and HA-hex key encodings, and the online license
/// checksum check.
/// </summary>
public class ByteTools
{
    /// <summary>
    /// 5 bytes (40 bits) encode to 8 symbols of 5 bits each.
    /// </summary>
    public const int BASE_HA_32_STR_LENGTH = 8;

    // -------------------------------------
    #region basic helper functions
    // -------------------------------------
    private static int HexChar2Byte(char hex)
    {
        // '0'-'9' are 48-57 (minus 48), 'A'-'F' are 65-70 (minus 55), 'a'-'f' are 97-102 (minus
        // 87). For example, 'b' = 98 - 87 = 11. Only hex digits are expected.
        int ic = hex;
        return ic - (ic < 58 ? 48 : ic < 97 ? 55 : 87);
    }

    public static byte[] HexStr2ByteArr(string hex, int additionalArrSize)
    {
        // An odd trailing character is ignored. The additionalArrSize extra bytes at the end stay
        // zero.
        int arr_len = hex.Length / 2;
        byte[] iba = new byte[arr_len + additionalArrSize];
        for (int i = 0; i < arr_len; i++)
            iba[i] = (byte)((HexChar2Byte(hex[i * 2]) << 4) + HexChar2Byte(hex[i * 2 + 1]));
        return iba;
    }

    public static string ByteArr2HexStr(byte[] ba, int startIdx, int numBytes)
    {
        // Writes two lowercase hex digits per byte. startIdx + numBytes must lie within ba.
        StringBuilder hex = new StringBuilder(numBytes * 2);
        for (int i = 0; i < numBytes; i++)
        {
            hex.AppendFormat("{0:x2}", ba[startIdx + i]);
        }
        return hex.ToString();
    }

    public static string ByteArr2HexStr(byte[] ba)
    {
        return ByteArr2HexStr(ba, 0, ba.Length);
    }

    // -------------------------------------
    #endregion
    // -------------------------------------


    // -------------------------------------
    /// <summary>
    /// This is the only authorised and tested implementation of the
    /// encoding and decoding of HexHTE keys according to the RTE-Key specification.
    /// 
    /// </summary>
    #region hexHTE
    // -------------------------------------
    static string basehte32alphabet = "ABEFGHJKLMOPQRSTUWXYZ13456789+-?"; // without I, N, V, 0, 2

    /// <summary>
    /// Packs the first 5 bytes, most significant bit first, into 8 symbols. At least 5 bytes are
    /// required and any more are ignored. For example, 00 00 00 00 1F encodes to "AAAAAAA?".
    /// </summary>
    public static string BaseHA32Encode(byte[] inBytes)
    {
        char[] outChar = {
                basehte32alphabet[ inBytes[0] >> 3 ],
                basehte32alphabet[ ((inBytes[0] & 0x07) << 2) | ( inBytes[1] >> 6 )  ],
                basehte32alphabet[ (inBytes[1] >> 1) & 0x1f ],
                basehte32alphabet[ ((inBytes[1] & 0x01) << 4) | (inBytes[2]>>4) ],
                basehte32alphabet[ ((inBytes[2] & 0x0f) << 1) | (inBytes[3] >> 7) ],
                basehte32alphabet[ (inBytes[3] >> 2) & 0x1f ],
                basehte32alphabet[ ((inBytes[3] & 0x03) << 3) | (inBytes[4] >>5) ],
                basehte32alphabet[ inBytes[4] & 0x1f ] };
        return new string(outChar);
    }

    public static byte[] BaseHA32Decode(string inStr)
    {
        // One slot per symbol. Fewer than 8 valid symbols leave trailing zeros, which count as
        // 'A'. More than 8 valid symbols throw IndexOutOfRangeException.
        byte[] v = new byte[8];

        // fill input vector with indecies
        int vIdx = 0;
        // Decoding is case-insensitive. Characters outside the alphabet, such as separators, are
        // skipped without using a slot.
        string upperStr = inStr.ToUpperInvariant();
        for (int inIdx = 0; inIdx < upperStr.Length; inIdx++)
        {
            char c = upperStr[inIdx];
            switch (c)
            {
                case 'A': v[vIdx++] = (byte)0; break;
                case 'B': v[vIdx++] = (byte)1; break;
                case 'E': v[vIdx++] = (byte)2; break;
                case 'F': v[vIdx++] = (byte)3; break;
                case 'G': v[vIdx++] = (byte)4; break;
                case 'H': v[vIdx++] = (byte)5; break;
                case 'J': v[vIdx++] = (byte)6; break;
                case 'K': v[vIdx++] = (byte)7; break;
                case 'L': v[vIdx++] = (byte)8; break;
                case 'M': v[vIdx++] = (byte)9; break;
                case 'O': v[vIdx++] = (byte)10; break;
                case 'P': v[vIdx++] = (byte)11; break;
                case 'Q': v[vIdx++] = (byte)12; break;
                case 'R': v[vIdx++] = (byte)13; break;
                case 'S': v[vIdx++] = (byte)14; break;
                case 'T': v[vIdx++] = (byte)15; break;
                case 'U': v[vIdx++] = (byte)16; break;
                case 'W': v[vIdx++] = (byte)17; break;
                case 'X': v[vIdx++] = (byte)18; break;
                case 'Y': v[vIdx++] = (byte)19; break;
                case 'Z': v[vIdx++] = (byte)20; break;
                case '1': v[vIdx++] = (byte)21; break;
                case '3': v[vIdx++] = (byte)22; break;
                case '4': v[vIdx++] = (byte)23; break;
                case '5': v[vIdx++] = (byte)24; break;
                case '6': v[vIdx++] = (byte)25; break;
                case '7': v[vIdx++] = (byte)26; break;
                case '8': v[vIdx++] = (byte)27; break;
                case '9': v[vIdx++] = (byte)28; break;
                case '+': v[vIdx++] = (byte)29; break;
                case '-': v[vIdx++] = (byte)30; break;
                case '?': v[vIdx++] = (byte)31; break;         
                default: break;
            }
        }

        // now reassemble the 40 bits we received from the 8 indecies
        byte[] outBytes = {
                (byte) ( ( v[0] <<3 ) | (v[1] >> 2 ) ),
                (byte) ( (v[1] << 6 & 0xc0) | (v[2] << 1) | (v[3] >>4) ),
                (byte) ( (v[3] << 4 & 0xf0) | (v[4] >>1 ) ),
                (byte) ( (v[4] << 7 & 0x80) | (v[5] << 2) | (v[6] >>3) ),
                (byte) ( (v[6] << 5 & 0xe0) | v[7] )
            };
        // Returns 5 bytes. Decoding the output of BaseHA32Encode gives back its first 5 input
        // bytes.
        return outBytes;
    }

    /// <summary>
    /// Determines whether a character is part of the alphabet of the Base32 encoding.
    /// </summary>
    /// <param name="c">C.</param>
    public static bool IsLegalBaseHA32Char(char c)
    {
        // Case-insensitive. The accepted set is exactly the 32 symbols of basehte32alphabet.
        c = char.ToUpper(c);
        switch (c)
        {
            case '+':  //with out N
            case '-':  //with out V
            case '1':  // with out 0
            case '3':  // with out 2
            case '4':
            case '5':
            case '6':
            case '7':
            case '8':
            case '9':
            case '?':  
            case 'A':
            case 'B':  // with out C
            case 'E':
            case 'F':
            case 'G':
            case 'H':
            case 'J':
            case 'K':
            case 'L':
            case 'M':
            case 'O': // without N
            case 'P':
            case 'Q':
            case 'R':
            case 'S':
            case 'T':
            case 'U':
            case 'W':
            case 'X':
            case 'Y':
            case 'Z':
                return true;

            default: 
                return false;
        }
    }

    public static void CopyUintIntoByteArray (uint i, byte[] b, int startIdx)
    {
        // Big-endian: 0x01020304 becomes 01 02 03 04. b needs 4 bytes from startIdx on.
        b [startIdx]     = (byte) (i >> 24);
        b [1 + startIdx] = (byte) (i >> 16);
        b [2 + startIdx] = (byte) (i >> 8);
        b [3 + startIdx] = (byte) (i);
    }

    /// <summary>
    /// Returns the length of a encoded HA-Hex string including the
    /// dash between the first nibble and the rest of the string.
    /// </summary>
    /// <returns>The length.</returns>
    /// <param name="homeVersion">If set to <c>true</c> home version.</param>
    public static int HaHexStrLength (bool homeVersion)
    {
            return 12;

    }

    /// <summary>
    /// Determines if is a encoded HA-Hex-String has the with including the dash
    /// the TelneFen special edition requires
    /// </summary>
    /// <returns><c>true</c> if is ha hex string length ok the specified s homeVersion; otherwise, <c>false</c>.</returns>
    public static bool HaHexStrLengthOk(string s, bool homeVersion)
    {
        // The length is compared as given, so surrounding spaces count.
        return s.Length == ByteTools.HaHexStrLength (homeVersion);
    }

    /// <summary>
    /// This is the only authorised and tested implementation of the
    /// encoding and decoding of HexHTE keys according to the RTE-Key specification.
    /// </summary>
    static string HAHexAlphabet = "AJKLMOPTU1456789";

    public static byte[] HAHexDecode(string inStr)
    {
        byte[] v;
        // The raw input length decides the form: 6 characters give 3 bytes, any other length gives
        // 6 bytes.
        if (inStr.Length == 6)
            v = new byte[6];
        else
            v = new byte[12];


        // fill input vector with indecies
        int vIdx = 0;
        string upperStr = inStr.ToUpperInvariant();
        // Skipped characters use no slot. A 6-character input containing them leaves trailing zero
        // slots, and more valid symbols than slots throw IndexOutOfRangeException.
        for (int inIdx = 0; inIdx < upperStr.Length; inIdx++)
        {
            char c = upperStr[inIdx];
            switch (c)
            {
                case '2':
                case '3':
                case 'N':
                case 'Q':
                case 'R':
                case 'S':
                    //leave these values out
                    //do not increment vIdx
                    break;
                case 'A': v [vIdx++] = (byte)0; break;
                case 'J': v [vIdx++] = (byte)1; break;
                case 'K': v [vIdx++] = (byte)2; break;
                case 'L': v [vIdx++] = (byte)3; break;
                case 'M': v [vIdx++] = (byte)4; break;
                case 'O': v [vIdx++] = (byte)5; break;
                case 'P': v [vIdx++] = (byte)6; break;
                case 'T': v [vIdx++] = (byte)7; break;
                case 'U': v [vIdx++] = (byte)8; break;
                case '1': v [vIdx++] = (byte)9; break;
                case '4': v [vIdx++] = (byte)10; break;
                case '5': v [vIdx++] = (byte)11; break;
                case '6': v [vIdx++] = (byte)12; break;
                case '7': v [vIdx++] = (byte)13; break;
                case '8': v [vIdx++] = (byte)14; break;
                case '9': v [vIdx++] = (byte)15; break;
                default: break;
            }
        }

        // The check is on the unfiltered length again, so it always matches the vector size chosen
        // above.
        if (inStr.Length == 6)
        {
            // now reassemble the 24 bits we received from the 6 indecies
            byte[] outBytesHome = {
                (byte) ( ( v[0] <<4 ) | v[1] ),
                (byte) ( ( v[2] <<4 ) | v[3] ),
                (byte) ( ( v[4] <<4 ) | v[5] ),
            };
            return outBytesHome;

        }
        else
        {
            // now reassemble the 48 bits we received from the 12 indecies
            byte[] outBytesFull = {
                (byte) ( ( v[0] <<4 ) | v[1] ),
                (byte) ( ( v[2] <<4 ) | v[3] ),
                (byte) ( ( v[4] <<4 ) | v[5] ),
                (byte) ( ( v[6] <<4 ) | v[7] ),
                (byte) ( ( v[8] <<4 ) | v[9] ),
                (byte) ( ( v[10] <<4 ) | v[11] )
            };
            return outBytesFull;
        }
    }

    /// <summary>
    /// Instead of 2 we will always use J
    /// Instead of 3 we will always use K
    /// Instead of N we will always use L
    /// Instead of Q we will always use M
    /// Instead of R we will always use O
    /// Instead of S we will always use P
    /// </summary>
    /// <returns>The encode.</returns>
    /// <param name="inBytes">In bytes.</param>
    public static string  HAHexEncode(byte[] inBytes)
    {
        char[] outChar;

        // 3 bytes give 6 symbols. Otherwise the first 6 bytes give 12 symbols, so fewer than 6
        // bytes throw. For example, {0x00, 0x1F, 0xFF} encodes to "AAJ999" and HAHexDecode
        // reverses it.
        if (inBytes.Length == 3)
        {
            outChar = new char[] {
                HAHexAlphabet [(inBytes [0] >> 4) & 0x0f],
                HAHexAlphabet [inBytes [0] & 0x0f],
                HAHexAlphabet [(inBytes [1] >> 4) & 0x0f],
                HAHexAlphabet [inBytes [1] & 0x0f],
                HAHexAlphabet [(inBytes [2] >> 4) & 0x0f],
                HAHexAlphabet [inBytes [2] & 0x0f],
            };
        }
        else
        {
            outChar = new char[] {
                HAHexAlphabet [(inBytes [0] >> 4) & 0x0f],
                HAHexAlphabet [inBytes [0] & 0x0f],
                HAHexAlphabet [(inBytes [1] >> 4) & 0x0f],
                HAHexAlphabet [inBytes [1] & 0x0f],
                HAHexAlphabet [(inBytes [2] >> 4) & 0x0f],
                HAHexAlphabet [inBytes [2] & 0x0f],
                HAHexAlphabet [(inBytes [3] >> 4) & 0x0f],
                HAHexAlphabet [inBytes [3] & 0x0f],
                HAHexAlphabet [(inBytes [4] >> 4) & 0x0f],
                HAHexAlphabet [inBytes [4] & 0x0f],
                HAHexAlphabet [(inBytes [5] >> 4) & 0x0f],
                HAHexAlphabet [inBytes [5] & 0x0f],
            };
        }
        return new string(outChar);
    }

    /// <summary>
    /// Determines whether a character is part of the alphabet of the HAHex encoding.
    /// </summary>
    /// <param name="c">C.</param>
    public static bool IsLegalHAHexChar(char c)
    {
        // Case-insensitive. Accepts exactly the 16 symbols of HAHexAlphabet, so characters that
        // HAHexDecode skips are rejected here.
        c = char.ToUpper(c);
        switch (c)
        {
            case '1':
            case '4':
            case '5':
            case '6':
            case '7':
            case '8':
            case '9':
            case 'A':
            case 'J': //with out I
            case 'K':
            case 'L':
            case 'M':
            case 'O':
            case 'P':
            case 'T':
            case 'U':
                return true;

            default: 
                return false;
        }
    }

    /// <summary>
    /// This is the interface to the correction functionality make corrections
    /// to an online license key (with the precalculated checksum at the end)
    /// which was perhaps manipulated by use during inter-verbal communication.
    /// 
    /// The following characters are replaced by others because one was mistaken
    /// for another one during inter-verbal-communication
    /// "1" for "I" en reverse (user entered: "I" will be converted to "1")
    /// "O" for "0" en reverse (user entered: "0" will be converted to "O")
    /// </summary>
    /// <returns>A Tuple.</returns>
    /// <param name="lic">A online license key with its precalculated checksum as provided by our back-end server
    /// communication solution.</param>
    public static Tuple <bool, string> VerifyOnlineLicenseCodeChecksum(string lic)
    {
        // The raw length is checked before trimming and separator removal.
        if (lic.Length < 3)
            // that is definitely by far to short
            return new Tuple<bool, string> (false, "");


        // This is a local replacement for the same method as
        // it is used in VST. The differences are:
        // - all directions are changed (both)
        // - we have to do the corrections on our own (the other one does it before the parser itself
        //   is called)
    
        int digitCount = 0;
        int codeCount = 0;

        // Sized to the raw length as an upper bound, because the checksum and separators are never
        // stored.
        char[] codeStore = new char [lic.Length];
        char checkSum = '*';

        // Spaces and dashes anywhere are ignored, and the input is matched case-insensitively.
        string upperLic = lic.Trim ().ToUpperInvariant ();
        for (int idx = 0; idx < upperLic.Length; idx++) {
            // get a character
            char c = upperLic [idx];
        
            // we simply jump over all space and dash characters
            switch (c) {
                case ' ':
                case '-':
                    continue;
            }
        
            // every "I" is treated as a "1"
            // every "0" is treated as a "O"
            char cModified;
            // The mapping happens before both table lookups, so 'I' and '0' are never looked up
            // themselves.
            if (c == 'I')
                cModified = '1';
            else if (c == '0')
                cModified = 'O';
            else
                cModified = c;
        
        
            // now we feed the data back into the store
            if (digitCount == 1)
                checkSum = cModified;
            else
                codeStore [codeCount++] = cModified;


            digitCount++;
        }
    
        // At least two code characters are required.
        if (codeCount < 2)
            // that is definitely by far to short
            return new Tuple<bool, string> (false, "");
    

    
        // get the value of the checksum
        int checkvalue;
        // The checksum alphabet has 37 symbols: A-Z without I, then 1 and 3-9, then + 2 % =. Any
        // other character fails.
        switch (checkSum) {
            case 'A':
                checkvalue = 0;
                break;
            case 'B':
                checkvalue = 1;
                break;
            case 'C':
                checkvalue = 2;
                break;
            case 'D':
                checkvalue = 3;
                break;
            case 'E':
                checkvalue = 4;
                break;
            case 'F':
                checkvalue = 5;
                break;
            case 'G':
                checkvalue = 6;
                break;
            case 'H':
                checkvalue = 7;
                break;
            case 'J':
                checkvalue = 8;
                break;      
            case 'K':
                checkvalue = 9;
                break;
            case 'L':
                checkvalue = 10;
                break;
            case 'M':
                checkvalue = 11;
                break;
            case 'N':
                checkvalue = 12;
                break;
            case 'O':
                checkvalue = 13;
                break;
            case 'P':
                checkvalue = 14;
                break;
            case 'Q':
                checkvalue = 15;
                break;
            case 'R':
                checkvalue = 16;
                break;
            case 'S':
                checkvalue = 17;
                break;
            case 'T':
                checkvalue = 18;
                break;
            case 'U':
                checkvalue = 19;
                break;  
            case 'V':
                checkvalue = 20;
                break;
            case 'W':
                checkvalue = 21;
                break;
            case 'X':
                checkvalue = 22;
                break;
            case 'Y':
                checkvalue = 23;
                break;
            case 'Z':
                checkvalue = 24;
                break;
            case '1':
                checkvalue = 25;
                break;   
            case '3':
                checkvalue = 26;
                break;
            case '4':
                checkvalue = 27;
                break;
            case '5':
                checkvalue = 28;
                break;
            case '6':
                checkvalue = 29;
                break;
            case '7':
                checkvalue = 30;
                break;
            case '8':
                checkvalue = 31;
                break;
            case '9':
                checkvalue = 32;
                break;
            case '+':
                checkvalue = 33;
                break;

            // since we are using a larger hex alphabet we have to
            // sum some digits which make up one of the larger digits (sorry)
            // as we are using digits and not hex numbers this looks a bit
            // confusing but unfortunately all values are calculated on tested and used
            // HA implementations...
            case '2':
                checkvalue = 34;
                break;
            case '%':
                checkvalue = 35;
                break;
            case '=':
                checkvalue = 36;
                break;
            default:
                return new Tuple<bool, string>(false, "");
        }
    

    
        // calc the orginal checksum
        int cs = 0;

        // cs = (cs * 32 + value) mod 37, with no overflow because cs stays below 37. For code
        // "BB": 1, then 32 + 1 = 33, which is '+'.
        for (int i = 0; i < codeCount; i++) {
            int codeEntryValue;

            // convert the "code part" to its value
            switch (codeStore [i]) {
                // Code symbols are limited to values 0-31, so '9', '+', '2', '%' and '=' are valid
                // only as the checksum.
                case 'A':
                    codeEntryValue = 0;
                    break;
                case 'B':
                    codeEntryValue = 1;
                    break;
                case 'C':
                    codeEntryValue = 2;
                    break;
                case 'D':
                    codeEntryValue = 3;
                    break;
                case 'E':
                    codeEntryValue = 4;
                    break;
                case 'F':
                    codeEntryValue = 5;
                    break;
                case 'G':
                    codeEntryValue = 6;
                    break;
                case 'H':
                    codeEntryValue = 7;
                    break;
                case 'J':
                    codeEntryValue = 8;
                    break;      
                case 'K':
                    codeEntryValue = 9;
                    break;
                case 'L':
                    codeEntryValue = 10;
                    break;
                case 'M':
                    codeEntryValue = 11;
                    break;
                case 'N':
                    codeEntryValue = 12;
                    break;
                case 'O':
                    codeEntryValue = 13;
                    break;
                case 'P':
                    codeEntryValue = 14;
                    break;
                case 'Q':
                    codeEntryValue = 15;
                    break;
                case 'R':
                    codeEntryValue = 16;
                    break;
                case 'S':
                    codeEntryValue = 17;
                    break;
                case 'T':
                    codeEntryValue = 18;
                    break;
                case 'U':
                    codeEntryValue = 19;
                    break;  
                case 'V':
                    codeEntryValue = 20;
                    break;
                case 'W':
                    codeEntryValue = 21;
                    break;
                case 'X':
                    codeEntryValue = 22;
                    break;
                case 'Y':
                    codeEntryValue = 23;
                    break;
                case 'Z':
                    codeEntryValue = 24;
                    break;
                case '1':
                    codeEntryValue = 25;
                    break;   
                case '3':
                    codeEntryValue = 26;
                    break;
                case '4':
                    codeEntryValue = 27;
                    break;
                case '5':
                    codeEntryValue = 28;
                    break;
                case '6':
                    codeEntryValue = 29;
                    break;
                case '7':
                    codeEntryValue = 30;
                    break;
                case '8':
                    codeEntryValue = 31;
                    break;
                default:
                    return new Tuple<bool, string>(false, "");
            }

            // the outcomes of the checksum build so far
            // are rotated 
            cs <<= 5;


            // add the new value like it would be a ring automatically closed
            cs += codeEntryValue;

            // the checksum alphabet has 37 entries therefore we can close the ring
            cs %= 37;
        }
    
        // A mismatch fails with an empty string, like every other rejection.
        if (checkvalue != cs)
            return new Tuple<bool, string>(false, "");


        
        // body with checksum
        string license = codeStore [0] + checkSum.ToString ();
        // The result puts the checksum back in second place with separators removed, for example
        // "B+B".
        for (int i = 1; i < codeCount; i++) {
            license += codeStore [i];
        }
        return new Tuple<bool, string>(true, license);
    }
    #endregion
    // -------------------------------------
}
