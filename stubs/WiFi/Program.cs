// Stands in for the cabinet's Wi-Fi service: the device's REST API on 127.0.0.1:8081/api/v1 that WiFiApiClient calls
// (scan, connect with a password, WPS, disconnect, the current connection, the connection check, ping). Its networks
// and whether a cable is plugged in come from a JSON file (first argument, networks.json by default); a connect
// succeeds only with the network's password. "--urls" sets where it listens.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var file = args.FirstOrDefault(a => !a.StartsWith("--")) ?? Path.Combine(System.AppContext.BaseDirectory, "networks.json");
var state = JsonSerializer.Deserialize<WiFiState>(File.ReadAllText(file));
Network connected = null;
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:8081");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
// The client maps replies by exact field names.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var api = app.MapGroup("/api/v1");

object Reply(bool ok, string message) => new { status = ok ? "success" : "error", message };

object Join(Network network)
{
    connected = network;
    System.Console.WriteLine($"wifi: joined {network.SSID}");
    return Reply(true, $"Connected to {network.SSID}");
}

api.MapGet("/wifi/scan", () => state.Networks.Select(n => new { n.SSID, n.SignalStrength, n.Security, n.BSSID, Connected = n == connected }));
api.MapPost("/wifi/connect", (ConnectRequest request) =>
{
    var network = state.Networks.FirstOrDefault(n => n.SSID == request.ssid);
    if (network == null) return Reply(false, $"No network {request.ssid}");
    return network.Password == (request.password ?? "") ? Join(network) : Reply(false, "Wrong password");
});
api.MapGet("/wifi/wps", () => state.Networks.FirstOrDefault(n => n.Wps) is { } n ? Join(n) : Reply(false, "No WPS network"));
api.MapGet("/wifi/disconnect", () =>
{
    connected = null;
    return Reply(true, "Disconnected");
});
api.MapGet("/wifi/", () => new
{
    ssid = connected?.SSID ?? "", signalStrength = connected?.SignalStrength ?? 0,
    ipAddress = connected == null ? "" : "192.168.1.50", macAddress = "02:00:00:00:00:aa"
});
api.MapGet("/check", () => state.Cable || connected != null ? Reply(true, "Online") : Reply(false, "No network"));
api.MapGet("/ping", () => Reply(true, "pong"));
app.Start();
System.Console.WriteLine($"wifi: {state.Networks.Count} networks from {file}, cable {(state.Cable ? "in" : "out")}");
app.WaitForShutdown();

record ConnectRequest(string ssid, string password);

class WiFiState
{
    public bool Cable { get; set; }
    public List<Network> Networks { get; set; } = new();
}

class Network
{
    public string SSID { get; set; }
    public string Password { get; set; }
    public int SignalStrength { get; set; }
    public string Security { get; set; }
    public string BSSID { get; set; }
    public bool Wps { get; set; }
}

/// <summary>Kept internal, so the projects that reference this one see their own Program.</summary>
internal partial class Program;
