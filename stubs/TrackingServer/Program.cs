// Stand-in for the tracking server the app posts to. POST v1/users/login checks email and password
// against the user list (--users FILE) and answers a token and the user id; POST v1/upload, with a
// known token, stores the messages and answers the ids it stored, its QNH and temperature (--qnh,
// --temperature) and the latest position of each device that other senders uploaded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var users = JsonNode.Parse(File.ReadAllText(app.Configuration["users"] ?? Path.Combine(AppContext.BaseDirectory, "users.json"))).AsArray();
double qnh = double.Parse(app.Configuration["qnh"] ?? "1013.25", CultureInfo.InvariantCulture);
double temperature = double.Parse(app.Configuration["temperature"] ?? "15", CultureInfo.InvariantCulture);
var tokens = new Dictionary<string, int>();
var stored = new List<(string Sender, JsonNode Message)>();

app.MapPost("/v1/users/login", async (HttpRequest request) =>
{
    var login = await JsonNode.ParseAsync(request.Body);
    var user = users.FirstOrDefault(u => (string)u["email"] == (string)login?["email"] && (string)u["password"] == (string)login?["password"]);
    if (user == null)
        return Results.Json(new { success = false });

    string token = Guid.NewGuid().ToString("N");
    lock (tokens)
        tokens[token] = (int)user["id"];
    return Results.Json(new { success = true, token, user = new { id = (int)user["id"] } });
});

app.MapPost("/v1/upload", async (HttpRequest request) =>
{
    lock (tokens)
        if (!tokens.ContainsKey(request.Headers.Authorization.ToString()))
            return Results.Unauthorized();

    var upload = await JsonNode.ParseAsync(request.Body);
    string sender = upload?["sender"]?.ToString();
    var ids = new List<long>();
    lock (stored)
    {
        foreach (var message in upload?["data"]?.AsArray() ?? new JsonArray())
        {
            stored.Add((sender, message.DeepClone()));
            ids.Add((long)message["ID"]);
        }

        var positions = stored.Where(s => s.Sender != sender)
            .GroupBy(s => (int)s.Message["deviceId"])
            .Select(g => g.Last().Message)
            .Select(m => new { deviceId = (int)m["deviceId"], lat = (double)m["lat"], lon = (double)m["lon"], pressure = (double)m["pressure"], source = (int)m["source"] })
            .ToList();
        return Results.Json(new { success = true, data = ids, qnh, temperature, positions });
    }
});

app.Run();
