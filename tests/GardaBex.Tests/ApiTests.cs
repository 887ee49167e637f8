/*
 * Runs the API and login clients through their real service registrations and replaces only the
 * primary HTTP handler with a fake server. That fake server answers every request with one fixed
 * status and body, and records each request it receives. Each test builds a new container, so
 * recorded requests and client flags such as ConnectorOutdated never carry over from one test to
 * the next. The cases fix how each status and JSON body becomes a result: login outcomes, lap
 * acceptance, duplicates, validation refusals and transient failures, race position posts, and
 * ledger send results. Retries stay active with no delay, so the server sees every attempt.
 */
using System.Net;
using System.Text;
using GardaBex.Api;
using GardaBex.Api.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Http.Resilience;
using Xunit;

namespace GardaBex.Tests;

public class ApiTests
{
    /// <summary>
    /// The expected request URIs in the asserts are written out in full on this base path, so
    /// changing it means changing those strings too.
    /// </summary>
    private static readonly Uri Base = new("https://www.racehub.example/api");

    /// <summary>Stands in for the Dorrovik server: answers every request with one status and body.</summary>
    private sealed class FakeServer(int status, string body) : HttpMessageHandler
    {
        /// <summary>
        /// Requests are recorded in arrival order. Each entry holds the full URI, the single
        /// X-API-Key value (or null when the header is absent), and the body text (empty when there
        /// is no content). Tests read this list after the call to check both what was sent and how
        /// many attempts were made.
        /// </summary>
        public List<(string Uri, string? ApiKey, string Body)> Requests { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Single throws if the header holds more than one value, so a client that set the key
            // twice would fail here rather than pass.
            Requests.Add((request.RequestUri!.ToString(),
                request.Headers.TryGetValues("X-API-Key", out var key) ? key.Single() : null,
                request.Content is null ? "" : await request.Content.ReadAsStringAsync()));
            // Every call gets the same status and body, retries included, so a failing status
            // keeps failing on every attempt.
            return new HttpResponseMessage((HttpStatusCode)status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        }
    }

    /// <summary>Registers the clients as the app does and only swaps the network for the fake server.</summary>
    private static T Build<T>(FakeServer server, Action<IServiceCollection> register) where T : notnull
    {
        var services = new ServiceCollection();
        register(services);
        // ConfigureAll reaches every named HttpClient that the register callback created, whatever
        // its name. Only the primary handler is swapped, so delegating handlers around it, such as
        // the resilience pipeline, still run.
        services.ConfigureAll<HttpClientFactoryOptions>(o => o.HttpMessageHandlerBuilderActions.Add(b => b.PrimaryHandler = server));
        // The retry pipeline stays in place, without its back-off delays.
        services.PostConfigureAll<HttpStandardResilienceOptions>(o => o.Retry.Delay = TimeSpan.Zero);
        // A new provider is built for each call and never shared, so every test gets its own
        // client instances and their state.
        return services.BuildServiceProvider().GetRequiredService<T>();
    }

    /// <summary>
    /// The key and connector version set here are what the submit test expects to see, in the
    /// X-API-Key header in particular.
    /// </summary>
    private static IDorrovikApiClient Api(FakeServer server) => Build<IDorrovikApiClient>(server,
        s => s.AddDorrovikApiClient(new DorrovikApiOptions { BaseUrl = Base, ApiKey = "key-1", ConnectorVersion = "2.0.0" }));

    /// <summary>
    /// Each login test builds its own server with the status and body under test and signs in with
    /// fixed credentials.
    /// </summary>
    private static Task<LoginResult> Login(int status, string body) =>
        Build<IDorrovikLoginClient>(new FakeServer(status, body), s => s.AddDorrovikLoginClient(Base, "2.0.0"))
            .LoginAsync("Ana", "secret", CancellationToken.None);

    /// <summary>
    /// ClientLapId lap-1 is the value the submit test looks for as client_lap_id in the posted
    /// JSON.
    /// </summary>
    private static SubmitLapRequest Lap() => new()
    {
        TrackCode = "Le Mans", TrackName = "Le Mans", CarCode = "Porsche 963", CarName = "Porsche 963",
        CarClass = "Hypercar", LapTimeMs = 215_000, IsOnline = false, SessionType = "Practice",
        LmuVersion = "connector-2.0.0", ClientLapId = "lap-1",
    };

    /// <summary>
    /// One car is enough for a post; the empty-list test reuses this request with its Positions
    /// replaced by an empty list.
    /// </summary>
    private static RacePositionsRequest Positions() => new()
    {
        RaceId = 5,
        Positions = [new RacePositionEntry { CarId = 1, PilotName = "Ana", VehicleName = "Porsche 963", Class = "Hypercar", X = 1, Z = 2, Place = 1, Laps = 3, InPits = 0, IsPlayer = 1 }],
    };

    /// <summary>
    /// The pilot id, name and key are all read from the JSON body of a 200 answer.
    /// </summary>
    [Fact]
    public async Task Login_success_returns_pilot_and_key()
        => Assert.Equal(new LoginResult.Success(7, "Ana", "k-7"),
            await Login(200, """{"success":true,"pilot_id":7,"pilot_name":"Ana","api_key":"k-7"}"""));

    /// <summary>
    /// The 401 status decides the result even though the body claims success.
    /// </summary>
    [Fact]
    public async Task Login_401_is_bad_credentials_whatever_the_body()
        => Assert.IsType<LoginResult.BadCredentials>(await Login(401, """{"success":true}"""));

    /// <summary>
    /// The 403 body's status string selects the result type. A status with no type of its own, such
    /// as banned, falls back to BadCredentials.
    /// </summary>
    [Theory]
    [InlineData("pending", typeof(LoginResult.AccountPending))]
    [InlineData("rejected", typeof(LoginResult.AccountRejected))]
    [InlineData("suspended", typeof(LoginResult.AccountSuspended))]
    [InlineData("banned", typeof(LoginResult.BadCredentials))]
    public async Task Login_403_reads_the_account_status(string status, Type expected)
        => Assert.IsType(expected, await Login(403, $$"""{"success":false,"status":"{{status}}","error":"why"}"""));

    /// <summary>
    /// A 503 with a body that is not JSON still gives TransientFailure, and its Reason starts with
    /// the status.
    /// </summary>
    [Fact]
    public async Task Login_5xx_is_transient()
        => Assert.StartsWith("HTTP 503", Assert.IsType<LoginResult.TransientFailure>(await Login(503, "<html/>")).Reason);

    /// <summary>
    /// The call is checked three ways: the parsed result, the exact endpoint, and the key and
    /// client lap id that were sent.
    /// </summary>
    [Fact]
    public async Task SubmitLap_success_posts_with_api_key_and_client_lap_id()
    {
        var server = new FakeServer(200, """{"success":true,"lap_id":42,"is_personal_best":true}""");
        // The body carries only lap_id 42 and is_personal_best true; the test expects the last two
        // flags of Success to be false.
        Assert.Equal(new SubmitLapResult.Success(42, true, false, false), await Api(server).SubmitLapAsync(Lap(), default));
        var (uri, key, body) = Assert.Single(server.Requests);
        Assert.Equal("https://www.racehub.example/api/submit_lap.php", uri);
        Assert.Equal("key-1", key);
        Assert.Contains("\"client_lap_id\":\"lap-1\"", body);
    }

    /// <summary>
    /// A 409 with duplicate true maps to Duplicate and carries the id of the lap already stored
    /// (41), instead of counting as a new Success.
    /// </summary>
    [Fact]
    public async Task SubmitLap_duplicate_is_not_a_new_acceptance()
        => Assert.Equal(new SubmitLapResult.Duplicate(41),
            await Api(new FakeServer(409, """{"success":false,"duplicate":true,"lap_id":41}""")).SubmitLapAsync(Lap(), default));

    /// <summary>
    /// For these bodies the refusal code comes from the rejected string after trimming. When
    /// rejected is true rather than a string, the code follows the error text: sector times give
    /// sector_zero and an unknown track gives unknown_track.
    /// </summary>
    [Theory]
    [InlineData("""{"success":false,"error":"Lap refused","rejected":" lap_too_fast "}""", "lap_too_fast")]
    [InlineData("""{"success":false,"error":"Invalid sector times","rejected":true}""", "sector_zero")]
    [InlineData("""{"success":false,"error":"Unknown track: Foo"}""", "unknown_track")]
    public async Task SubmitLap_permanent_refusal_is_validation_rejected(string body, string code)
    {
        var rejected = Assert.IsType<SubmitLapResult.ValidationRejected>(
            await Api(new FakeServer(422, body)).SubmitLapAsync(Lap(), default));
        // HttpStatus keeps the 422 the server sent, next to the derived code.
        Assert.Equal((code, 422), (rejected.Code, rejected.HttpStatus));
    }

    /// <summary>
    /// A 200 with success false and an error the client does not recognise is not a permanent
    /// refusal. It becomes TransientFailure, so the lap stays due to be sent again.
    /// </summary>
    [Fact]
    public async Task SubmitLap_unrecognised_refusal_is_retried_later()
        => Assert.IsType<SubmitLapResult.TransientFailure>(
            await Api(new FakeServer(200, """{"success":false,"error":"database busy"}""")).SubmitLapAsync(Lap(), default));

    [Fact]
    public async Task SubmitLap_5xx_is_retried_by_the_pipeline_then_transient()
    {
        var server = new FakeServer(503, "<html>down</html>");
        var failure = Assert.IsType<SubmitLapResult.TransientFailure>(await Api(server).SubmitLapAsync(Lap(), default));
        // The status reported is the one from the last attempt, since every attempt gets the same
        // 503.
        Assert.Equal(503, failure.HttpStatus);
        Assert.Equal(4, server.Requests.Count); // first try + 3 retries
    }

    /// <summary>
    /// A 200 with success true makes the call return true, and exactly one request goes to the race
    /// positions endpoint.
    /// </summary>
    [Fact]
    public async Task RacePositions_success_posts_to_race_positions()
    {
        var server = new FakeServer(200, """{"success":true}""");
        Assert.True(await Api(server).SubmitRacePositionsAsync(Positions(), default));
        Assert.Equal("https://www.racehub.example/api/race_positions.php", Assert.Single(server.Requests).Uri);
    }

    /// <summary>
    /// The 403 body's error value connector_outdated is what raises the flag.
    /// </summary>
    [Fact]
    public async Task RacePositions_403_connector_outdated_sets_the_flag()
    {
        var api = Api(new FakeServer(403, """{"success":false,"error":"connector_outdated","message":"Mettez à jour GardaBex"}"""));
        // The call returns false, but the client keeps the outdated state and the server's message
        // for the caller to show.
        Assert.False(await api.SubmitRacePositionsAsync(Positions(), default));
        Assert.True(api.ConnectorOutdated);
        Assert.Equal("Mettez à jour GardaBex", api.ConnectorOutdatedMessage);
    }

    [Fact]
    public async Task RacePositions_with_no_cars_posts_nothing()
    {
        var server = new FakeServer(200, "{}");
        // An empty car list is refused before any request: the call returns false and the server
        // records nothing.
        Assert.False(await Api(server).SubmitRacePositionsAsync(Positions() with { Positions = [] }, default));
        Assert.Empty(server.Requests);
    }

    /// <summary>
    /// success must be the JSON boolean true: the string "true" counts as Failed. 404 and 413 each
    /// map to their own result, and any other error status, such as 401, gives Failed.
    /// </summary>
    [Theory]
    [InlineData(200, """{"success":true}""", LedgerSendResult.Accepted)]
    [InlineData(200, """{"success":"true"}""", LedgerSendResult.Failed)]
    [InlineData(404, "", LedgerSendResult.EndpointMissing)]
    [InlineData(413, "", LedgerSendResult.PacketRefused)]
    [InlineData(401, "", LedgerSendResult.Failed)]
    public async Task LedgerSend_maps_the_server_answer(int status, string body, LedgerSendResult expected)
    {
        var server = new FakeServer(status, body);
        // A minimal report with one day of counters and one lap, enough for the client to
        // serialise and send.
        var report = new LapLedgerReport
        {
            InstallId = "install-1", SentAt = "2025-01-01T00:00:00Z", Reason = "test",
            Days = [new LapLedgerDay { Day = "2025-01-01", Counters = new Dictionary<string, int> { ["accepted"] = 1 } }],
            Laps = [new LapLedgerLap { CapturedAt = "2025-01-01T00:00:00.000Z", Outcome = "accepted", ClientLapId = "lap-1" }],
        };
        Assert.Equal(expected, await Api(server).SubmitLapLedgerAsync(report, default));
        // The ledger goes to the v3 endpoint, and in every case it is sent exactly once, with no
        // retry.
        Assert.Equal("https://www.racehub.example/api/v3/lap_ledger.php", Assert.Single(server.Requests).Uri);
    }
}
