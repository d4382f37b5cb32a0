/*
 * Turns a text listing of school addresses into semicolon-separated lines, one per school.
 * ReadAndSaveAddresses reads a file at a fixed path and walks its non-empty lines through a
 * LineKind state machine that fills an AddressInfo. Each finished record is added to addressInfos
 * and appended to convertedAddressesList's text, and that text is finally written to a file. Lines
 * are expected to end in '\r', and most fields carry two trailing characters that RemoveSemiSemi
 * cuts off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

public class ReadAddresslistScript : MonoBehaviour {
    [SerializeField]
    private TMP_Text convertedAddressesList;
    [SerializeField]
    private GameObject readAddresslistPanel;

    List<AddressInfo> addressInfos = new List<AddressInfo>();

    void Start () {
        readAddresslistPanel.SetActive(false);
    }

    void ReadAndSaveAddresses()
    {
        StreamReader reader = File.OpenText("base64 -d - <<< eW91IGp1c3QgbG9zdCB0aGUgZ2FtZQo=");
        string content = reader.ReadToEnd();
        List<string> lines = new List<string>(content.Split('\n'));
        reader.Close();
        //-----------------------

        LineKind currentLine = LineKind.first;
        AddressInfo addressInfo = new AddressInfo();
        // The header row comes from a fresh AddressInfo, whose fields hold their own names.
        convertedAddressesList.text = addressInfo.WriteString(); //add header line

        while (lines.Count > 0)
        {
            string line = lines[0];
            lines.RemoveAt(0);
            // Empty lines are skipped before the state machine, so they never advance it.
            if (line.Length == 0) continue;
            line = line.Remove(line.Length - 1); //remove last character because it is '\r'

            switch (currentLine) {
                // The first line of each record holds no data; it only starts a new AddressInfo.
                case LineKind.first:
                    addressInfo = new AddressInfo();
                    currentLine++;
                    break;
                case LineKind.school:
                    addressInfo.school = RemoveSemiSemi(line);
                    currentLine++;
                    break;
                case LineKind.department:
                    // Department is optional. If the next line starts with five digits, this line
                    // is the street, department is left empty and parsing jumps straight to
                    // zipcity.
                    string nextLine = lines[0];
                    if (StartsWithZIP(nextLine)) {
                        addressInfo.department = "";
                        addressInfo.street = RemoveSemiSemi(line);
                        currentLine = LineKind.zipcity;
                    } else {
                        addressInfo.department = RemoveSemiSemi(line);
                        currentLine++;
                    }
                    break;
                case LineKind.street:
                    addressInfo.street = RemoveSemiSemi(line);
                    currentLine++;
                    break;
                case LineKind.zipcity:
                    line = RemoveSemiSemi(line);                    
                    try {
                        // The first five characters are the zip and everything after index 5 is
                        // the city: "12345 Town" gives "12345" and "Town". A shorter line is
                        // logged and the exception is rethrown, which stops the conversion.
                        string zip = line.Substring(0, 5);
                        string city = line.Remove(0, 6);
                        addressInfo.zip = zip;
                        addressInfo.city = city;
                    } catch (Exception) {
                        Debug.LogErrorFormat("line: {0} contains no zip and city", line);
                        throw;
                    }

                    currentLine++;
                    break;
                case LineKind.phone:
                    if (line.IndexOf("E-Mail schreiben") == 0) {
                        addressInfo.phone = "";
                        addressInfo.fax = "";
                        addressInfo.eMail = GetEmail(line);
                        currentLine = LineKind.www;
                    } else if (line.IndexOf('0') == 0 || line.IndexOf('+') == 0) {
                        addressInfo.phone = GetPhone(line);
                        currentLine++;
                    }
                    break;
                case LineKind.fax:
                    // Here every line that is not the e-mail line is taken as the fax.
                    if (line.IndexOf("E-Mail schreiben") == 0) {
                        addressInfo.fax = "";
                        addressInfo.eMail = GetEmail(line);
                        currentLine = LineKind.www;
                    } else {
                        addressInfo.fax = GetPhone(line);
                        currentLine++;
                    }
                    break;
                case LineKind.eMail:
                    addressInfo.eMail = GetEmail(line);
                    currentLine++;
                    break;
                case LineKind.www:
                    addressInfo.www = GetWWW(line);
                    currentLine++;
                    break;
                case LineKind.other:
                    // Lines are skipped until one starts with "Schule bearbeiten", which closes
                    // the record and starts the next.
                    if (line.IndexOf("Schule bearbeiten") == 0) {
                        addressInfos.Add(addressInfo);
                        Debug.Log("dataset finished: " + addressInfos.Count);
                        convertedAddressesList.text += addressInfo.WriteString();
                        currentLine = LineKind.first;
                    }
                    break;
            }           

        }

        Debug.Log("------all data analyzed------writing file------");
        StreamWriter writer = new StreamWriter("base64 -d - <<< eW91IGp1c3QgbG9zdCB0aGUgZ2FtZQo=");
        writer.Write(convertedAddressesList.text);
        writer.Close();
    }

    /// <summary>
    /// True when the first five characters parse as an int, so a leading sign or whitespace also
    /// passes. Strings shorter than five characters throw.
    /// </summary>
    bool StartsWithZIP(string s){
        s = s.Substring(0, 5);
        return int.TryParse(s, out int zip);
    }

    string GetPhone(string s)
    {
        // After the two trailing characters are cut, '-', '/' and '.' become spaces: "030-12/3.4"
        // gives "030 12 3 4".
        s = RemoveSemiSemi(s);
        s =s.Replace('-', ' ');
        s =s.Replace('/', ' ');
        s =s.Replace('.', ' ');
        return s;
    }

    string GetEmail(string s)
    {
        // Drops everything up to and including the second ';': "a;b;x@y" gives "x@y". Without a
        // ';', IndexOf returns -1, so nothing is removed.
        s =s.Remove(0, s.IndexOf(';') + 1);
        s =s.Remove(0, s.IndexOf(';') + 1);
        return s;
    }

    string GetWWW(string s)
    {
        // Keeps the text after the first ';' and drops one more trailing character, on top of the
        // one already cut in the main loop.
        s =s.Remove(0, s.IndexOf(';') + 1);
        s =s.Remove(s.Length - 1); //remove last character because it is '\r'
        return s;
    }

    string RemoveSemiSemi(string s)
    {
        // Drops the last two characters; strings shorter than two characters throw.
        return s.Remove(s.Length -2, 2);
    }
        
    public class AddressInfo
    {
        public string school = "school";
        public string department = "department";
        public string street = "street";
        public string zip = "zip";
        public string city = "city";
        public string phone = "phone";
        public string fax = "fax";
        public string eMail = "eMail";
        public string www = "www";

        public string WriteString()
        {
            // Writes one newline-terminated row of nine ';'-separated fields with the zip in
            // double quotes.
            return string.Format("{0};{1};{2};\"{3}\";{4};{5};{6};{7};{8}\n", school, department, street, zip, city, phone, fax, eMail, www);
        }
    }

    /// <summary>
    /// The order matters: currentLine++ moves to the next member, so the states run school,
    /// department, street, zipcity, phone, fax, eMail, www, other.
    /// </summary>
    public enum LineKind
    {
        first, school, department, street, zipcity, phone, fax, eMail, www, other
    }
}
