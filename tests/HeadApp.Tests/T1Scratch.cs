using System;
using System.IO;
using Xunit;
public class T1Scratch
{
    [Fact]
    public void Explore()
    {
        var lines = File.ReadAllLines("/tmp/t1/cmds.txt");
        var o = new StringWriter();
        Session s = null;
        try
        {
            foreach (var l in lines)
            {
                if (l == "!patient") s = LoginTests.TherapistWithPatient();
                else if (l == "!patientall") s = LoginTests.TherapistWithPatient(openAllLevels: true);
                else if (l.StartsWith("!sleep")) System.Threading.Thread.Sleep(int.Parse(l.Substring(7)));
                else if (l.StartsWith("#")) continue;
                else if (l.StartsWith("!api ")) o.WriteLine("API " + l + "\n" + SessionsOnServer.Post(l.Substring(5)));
                else if (l.StartsWith("!ov ")) o.WriteLine("OV " + l + "\n" + SessionsOnServer.Overview(l.Substring(4)));
                else { o.WriteLine(">> " + l); o.WriteLine(s.Do(l)); }
            }
        }
        catch (Exception e) { o.WriteLine("EXC " + e); }
        finally { File.WriteAllText("/tmp/t1/out.txt", o.ToString()); s?.Dispose(); }
    }
}
