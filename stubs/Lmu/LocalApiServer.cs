// Stand-in for Le Mans Ultimate: the game's local HTTP API (session name and cut rules) as LmuLocalApi reads it, on localhost.
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Lmu;

internal sealed class LocalApiServer
{
    private const string Prefix = "http://localhost:6397/";

    private readonly SessionFile _file;
    private readonly SessionDriver _driver;
    private readonly HttpListener _listener = new();

    public LocalApiServer(SessionFile file, SessionDriver driver)
    {
        _file = file;
        _driver = driver;
        _listener.Prefixes.Add(Prefix);
    }

    public void Start()
    {
        _listener.Start();
        new Thread(Serve) { IsBackground = true, Name = "LMU local API" }.Start();
        Program.Log($"Local API on {Prefix}");
    }

    private void Serve()
    {
        while (true)
        {
            var ctx = _listener.GetContext();
            var request = ctx.Request;
            var body = (request.HttpMethod, request.Url.AbsolutePath) switch
            {
                ("GET", "/rest/watch/sessionInfo") => SessionInfo(),
                ("GET", "/rest/sessions") => SessionSettings(),
                ("POST", "/rest/sessions/settings") => ChangeSetting(request.InputStream),
                _ => null,
            };
            ctx.Response.StatusCode = body is null ? 404 : 200;
            ctx.Response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(body ?? "{}");
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    // In the menu (between sessions) there is no session name.
    private string SessionInfo()
    {
        var phase = _driver.Current;
        return phase is null
            ? "{}"
            : $"{{\"session\":{Json(phase.Name)},\"trackName\":{Json(_file.Track)},\"numberOfVehicles\":{1 + (_file.Opponents?.Count ?? 0)}}}";
    }

    private string SessionSettings()
    {
        var rule = _driver.CutRule;
        var allowed = _driver.CutsAllowed is int n ? $",\"SESSSET_Cuts_Allowed\":{{\"currentValue\":{n}}}" : "";
        return rule is null
            ? "{" + allowed.TrimStart(',') + "}"
            : $"{{\"SESSSET_Cut_Rules\":{{\"currentValue\":{rule.Value},\"stringValue\":{Json(rule.Label)}}}{allowed}}}";
    }

    // { "sessionSetting": "SESSSET_Cut_Rules", "stringValue": "Default" }: the menu setting for the next session.
    private string? ChangeSetting(Stream input)
    {
        var change = (SettingChange)new DataContractJsonSerializer(typeof(SettingChange)).ReadObject(input);
        if (change.SessionSetting != "SESSSET_Cut_Rules")
        {
            return null;
        }

        var known = (_file.Sessions.Select(s => s.CutRules).Append(_file.CutRules))
            .FirstOrDefault(r => r is not null && string.Equals(r.Label, change.StringValue, StringComparison.OrdinalIgnoreCase));
        _driver.CutRule = known ?? new CutRule { Value = _driver.CutRule?.Value ?? 0, Label = change.StringValue };
        Program.Log($"Cut rules set to {_driver.CutRule.Label} through the local API.");
        return "{}";
    }

    private static string Json(string value) =>
        "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    [DataContract]
    private sealed class SettingChange
    {
        [DataMember(Name = "sessionSetting")] public string SessionSetting { get; set; } = "";
        [DataMember(Name = "stringValue")] public string StringValue { get; set; } = "";
    }
}
