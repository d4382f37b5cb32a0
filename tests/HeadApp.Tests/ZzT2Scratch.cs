using System;
using System.IO;
using System.Text;
using Xunit;

public class ZzT2Scratch
{
    [Fact]
    public void Explore()
    {
        var f = Environment.GetEnvironmentVariable("T2CMDS") ?? "/tmp/t2/cmds.txt";
        var lines = File.ReadAllLines(f);
        var sb = new StringBuilder();
        var err = new StreamWriter("/tmp/t2/err.txt") { AutoFlush = true }; Console.SetError(err);
        bool open = lines.Length > 0 && lines[0].Trim() == "#open";
        using (var s = LoginTests.TherapistWithPatient(1950, open))
        {
            foreach (var l in lines)
            {
                if (l.StartsWith("#")) continue;
                if (l.StartsWith("sleep ")) { System.Threading.Thread.Sleep((int)(double.Parse(l.Substring(6)) * 1000)); continue; }
                sb.AppendLine("> " + l); err.WriteLine("> " + l);
                try { sb.Append(s.Do(l)); } catch (Exception e) { sb.AppendLine("EXC " + e); }
                File.WriteAllText("/tmp/t2/out.txt", sb.ToString());
            }
        }
        File.WriteAllText("/tmp/t2/out.txt", sb.ToString());
    }
}
