using System;
using System.IO;
using System.Text;
using Xunit;

public class ZzT3Scratch
{
    [Fact]
    public void Explore()
    {
        var f = Environment.GetEnvironmentVariable("T3CMDS"); if (string.IsNullOrEmpty(f)) f = "/tmp/t3/cmds.txt";
        if (!File.Exists(f)) return;
        var lines = File.ReadAllLines(f);
        var sb = new StringBuilder();
        Session s = null;
        try
        {
            foreach (var l in lines)
            {
                if (l.StartsWith("#")) continue;
                if (l == "!login") { s = LoginTests.LoggedInTherapist(out _); continue; }
                if (l == "!patient") { s = LoginTests.TherapistWithPatient(); continue; }
                if (l == "!fresh") { s = new Session(); continue; }
                if (l.StartsWith("!sleep ")) { System.Threading.Thread.Sleep((int)(double.Parse(l.Substring(7)) * 1000)); continue; }
                if (l.StartsWith("!api ")) { sb.AppendLine("API " + l + "\n" + SessionsOnServer.Post(l.Substring(5))); continue; }
                sb.AppendLine("> " + l);
                try { sb.Append(s.Do(l)); } catch (Exception e) { sb.AppendLine("EXC " + e); }
                File.WriteAllText(f + ".out", sb.ToString());
            }
        }
        catch (Exception e) { sb.AppendLine("EXC " + e); }
        finally { File.WriteAllText(f + ".out", sb.ToString()); s?.Dispose(); }
    }
}
