// Stand-in for the cloud sync server that LannolixSyncService talks to, which can't be had here: a
// small local server for the same REST API (base /api/v1/sync, HTTP Basic user "WebApi" with the
// password given at its start). It keeps in memory, per userId, the projects and, per userId and
// project, the measuring points and measurements, each with its own knowledge, and stores and
// merges what clients send with DALTEDOR.Sync's collections. Bodies are Newtonsoft.Json with its
// default settings, as the client writes and reads them.
//
//   POST projects?userId=U                         body: the client's SyncDataPackageDto
//        -> 201, the server's package with Data {Projects} newer than the client's knowledge
//   PUT  projects?userId=U                         body: the client's package with its newer data
//        -> 200 after the merge
//   POST inclinometer/data?userId=U&projectGlobalId=G  (Data {InDeviceMeasuringPoints, InMeasurements})
//   PUT  inclinometer/data?userId=U&projectGlobalId=G
//
// A wrong password gets 401, a body that can't be read 400.
using System.Text;
using DALTEDOR.Sync;
using DALTEDOR.Sync.Abstract;
using DALTEDOR.Sync.BusinessObjects;
using DALTEDOR.Sync.Concrete;
using Newtonsoft.Json;

namespace SyncServer;

public static class Server
{
    /// <summary>
    /// dotnet run --project stubs/SyncServer -- &lt;port&gt; &lt;password&gt;
    /// </summary>
    public static void Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: SyncServer <port> <password>");
            Environment.Exit(2);
            return;
        }

        var app = Start(port, args[1]);
        Console.WriteLine($"Sync server listening on {app.Urls.First()}/api/v1/sync");
        app.WaitForShutdown();
    }

    /// <summary>
    /// Starts the server on 127.0.0.1 and the given port (0 picks a free one, see Urls) and returns
    /// it running; dispose or stop it to end it.
    /// </summary>
    public static WebApplication Start(int port, string password)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        string authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("WebApi:" + password));
        app.Use(async (context, next) =>
        {
            if (context.Request.Headers.Authorization != authorization)
            {
                context.Response.Headers.WWWAuthenticate = "Basic";
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            await next(context);
        });

        // The server's replica id, fixed for its lifetime, as its data is.
        var replicaId = Guid.NewGuid();
        var projects = new Store<ProjectData>(replicaId);
        var inclinometerData = new Store<InclinometerData>(replicaId);
        var api = app.MapGroup("/api/v1/sync");
        api.MapPost("projects", async (HttpRequest request, string userId) =>
            projects.Answer(userId, await ReadBody(request)));
        api.MapPut("projects", async (HttpRequest request, string userId) =>
            projects.Merge(userId, await ReadBody(request)));
        api.MapPost("inclinometer/data", async (HttpRequest request, string userId, Guid projectGlobalId) =>
            inclinometerData.Answer(userId + "/" + projectGlobalId.ToString("N"), await ReadBody(request)));
        api.MapPut("inclinometer/data", async (HttpRequest request, string userId, Guid projectGlobalId) =>
            inclinometerData.Merge(userId + "/" + projectGlobalId.ToString("N"), await ReadBody(request)));

        app.Start();
        return app;
    }

    private static async Task<string> ReadBody(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        return await reader.ReadToEndAsync();
    }
}

/// <summary>
/// The server's replica of one kind of data, one copy and knowledge per key.
/// </summary>
internal class Store<T>(Guid replicaId) where T : class, ISyncData<T>, new()
{
    private readonly Dictionary<string, (T Data, SyncKnowledge Knowledge)> _replicas = new();

    /// <summary>
    /// Answers the client's knowledge with our items that it has not seen, and our knowledge.
    /// </summary>
    public IResult Answer(string key, string body)
    {
        SyncDataPackageDto partner;
        try
        {
            partner = JsonConvert.DeserializeObject<SyncDataPackageDto>(body);
        }
        catch (JsonException)
        {
            return Results.BadRequest();
        }

        if (partner == null)
        {
            return Results.BadRequest();
        }

        lock (_replicas)
        {
            var own = Get(key);
            var answer = new SyncDataPackageDto<T>
            {
                ReplicaId = replicaId,
                ReplicaName = "SyncServer",
                Knowledge = own.Knowledge,
                DestSrcSync = partner.DestSrcSync,
                ReturnCode = SyncReturnCodes.Success,
                // A client that sends no knowledge has seen nothing.
                Data = own.Data.ExtractNewerItems(partner.Knowledge ?? new SyncKnowledge())
            };
            return Results.Content(JsonConvert.SerializeObject(answer), "application/json", Encoding.UTF8,
                StatusCodes.Status201Created);
        }
    }

    /// <summary>
    /// Merges the client's newer items into ours; the newer copy of an item wins.
    /// </summary>
    public IResult Merge(string key, string body)
    {
        SyncDataPackageDto<T> partner;
        try
        {
            partner = JsonConvert.DeserializeObject<SyncDataPackageDto<T>>(body);
        }
        catch (JsonException)
        {
            return Results.BadRequest();
        }

        if (partner?.Data == null)
        {
            return Results.BadRequest();
        }

        lock (_replicas)
        {
            var own = Get(key);
            own.Data.Merge(partner.ReplicaId, partner.Data, own.Knowledge);
        }

        return Results.Ok();
    }

    private (T Data, SyncKnowledge Knowledge) Get(string key)
    {
        if (!_replicas.TryGetValue(key, out var own))
        {
            own = (new T(), new SyncKnowledge());
            _replicas[key] = own;
        }

        return own;
    }
}

internal interface ISyncData<T>
{
    T ExtractNewerItems(SyncKnowledge partnerKnowledge);

    void Merge(Guid partnerReplica, T partnerData, SyncKnowledge ownKnowledge);
}

/// <summary>
/// The Data of a projects package, as the client's SyncProjectDataDto writes it.
/// </summary>
internal class ProjectData : ISyncData<ProjectData>
{
    public ISyncObjectCollection<ProjectDto> Projects = new SyncObjectCollection<ProjectDto>();

    public ProjectData ExtractNewerItems(SyncKnowledge partnerKnowledge)
    {
        return new ProjectData { Projects = Projects.ExtractNewerItems(partnerKnowledge) };
    }

    public void Merge(Guid partnerReplica, ProjectData partnerData, SyncKnowledge ownKnowledge)
    {
        Projects.Merge(partnerReplica, partnerData.Projects, ownKnowledge);
    }
}

/// <summary>
/// The Data of an inclinometer package, as the client's SyncInclinometerDataDto writes it.
/// </summary>
internal class InclinometerData : ISyncData<InclinometerData>
{
    public ISyncObjectCollection<InDeviceMeasuringPointDto> InDeviceMeasuringPoints = new SyncObjectCollection<InDeviceMeasuringPointDto>();

    public ISyncObjectCollection<InMeasurementDto> InMeasurements = new SyncObjectCollection<InMeasurementDto>();

    public InclinometerData ExtractNewerItems(SyncKnowledge partnerKnowledge)
    {
        return new InclinometerData
        {
            InDeviceMeasuringPoints = InDeviceMeasuringPoints.ExtractNewerItems(partnerKnowledge),
            InMeasurements = InMeasurements.ExtractNewerItems(partnerKnowledge)
        };
    }

    public void Merge(Guid partnerReplica, InclinometerData partnerData, SyncKnowledge ownKnowledge)
    {
        InDeviceMeasuringPoints.Merge(partnerReplica, partnerData.InDeviceMeasuringPoints, ownKnowledge);
        InMeasurements.Merge(partnerReplica, partnerData.InMeasurements, ownKnowledge);
    }
}
