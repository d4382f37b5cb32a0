/*
 * Sends JSON to the local server on port 8000 with the login token and the chosen patient's ID,
 * and parses the JSON reply. Overview asks for a module's first ten sessions and returns the
 * reply's Sessions array.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

// reads what the server stand-in holds for the chosen patient, as the game's own requests would
static class SessionsOnServer
{
    internal static JObject Post(string api, JObject extra = null)
    {
        var body = new JObject { ["LoginToken"] = ObdaRo.General.LoginToken, ["PatientID"] = UserDataSaver.instance.choosenUser.patient.patientID.ToJsonValue() };
        // Merge adds the extra fields and overrides any key they share with the base body.
        if (extra != null) body.Merge(extra);
        using (var web = new WebClient { Encoding = Encoding.UTF8 })
        {
            web.Headers[HttpRequestHeader.ContentType] = "application/json";
            return JObject.Parse(web.UploadString("http://127.0.0.1:8000/" + api, body.ToString()));
        }
    }

    internal static JArray Overview(string module)
    {
        return (JArray)Post("api/get" + module + "SessionsOverview", new JObject { ["NumSessions"] = 10, ["SkipSessions"] = 0 })["Sessions"];
    }
}
