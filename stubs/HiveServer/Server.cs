// Stand-in for the back-end server: keeps each X-Auth-Token account's data in memory and serves the routes the app calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using HiveServer.Client.Dtos;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace HiveServer
{
    public static class Server
    {
        record Kind(string Parent, Type Dto, string List, string ParentKey, string IdKey, string Key);
        record Item(string Kind, long Parent, JsonObject Data);
        class Hive { public JsonObject Data; public readonly List<JsonObject> Samples = new(); }
        class Account
        {
            public readonly SortedDictionary<long, Item> Items = new();
            public readonly SortedDictionary<long, Hive> Hives = new();
            public readonly Dictionary<string, string> Registrations = new();
        }

        static readonly Dictionary<string, Kind> Kinds = new()
        {
            ["apiary"] = new(null, typeof(ApiaryDto), null, null, null, null),
            ["apiary-hive"] = new("apiary", typeof(ApHiveDto), "apiaryHives", "apiaryID", "hiveID", "apHive"),
            ["inspection"] = new("apiary-hive", typeof(InspectionDto), "hiveInspections", "hiveID", "inspectionID", "inspection"),
            ["honey-harvest"] = new("apiary-hive", typeof(HoneyHarvestDto), "hiveHoneyHarvests", "hiveID", "honeyHarvestID", "honeyHarvest"),
            ["todo"] = new("apiary-hive", typeof(TodoDto), "hiveToDos", "hiveID", "toDoID", "toDo"),
        };
        static readonly string[] Flags = { "pollen", "closed", "open", "eggs", "mother", "fetusOpened", "fetusClosed", "toCheck" };
        static readonly ConcurrentDictionary<string, Account> Accounts = new();
        static long _lastId;

        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            app.Use((c, next) =>
            {
                if (!string.IsNullOrEmpty(c.Request.Headers["X-Auth-Token"])) return next(c);
                c.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return System.Threading.Tasks.Task.CompletedTask;
            });

            app.MapGet("/api/apiary", (HttpContext c) =>
            {
                var a = Acc(c);
                lock (a) return Results.Ok(new JsonArray(a.Items.Where(i => i.Value.Kind == "apiary").Select(i => (JsonNode)Tree(a, i.Key)).ToArray()));
            });
            foreach (var (name, kind) in Kinds)
            {
                app.MapPost($"/api/{name}/{{parent:long?}}", async (HttpContext c, long? parent) =>
                {
                    var form = await c.Request.ReadFormAsync();
                    var a = Acc(c);
                    lock (a)
                    {
                        if (kind.Parent != null && !(parent is long p && a.Items.TryGetValue(p, out var owner) && owner.Kind == kind.Parent)) return Results.NotFound();
                        a.Items[System.Threading.Interlocked.Increment(ref _lastId)] = new Item(name, kind.Parent == null ? 0 : parent.Value, Fill(new JsonObject(), kind.Dto, form));
                    }
                    return Results.Ok();
                });
                app.MapPut($"/api/{name}/{{id:long}}", async (HttpContext c, long id) =>
                {
                    var form = await c.Request.ReadFormAsync();
                    var a = Acc(c);
                    lock (a)
                    {
                        if (!a.Items.TryGetValue(id, out var item) || item.Kind != name) return Results.NotFound();
                        Fill(item.Data, kind.Dto, form);
                    }
                    return Results.Ok();
                });
                app.MapDelete($"/api/{name}/{{id:long}}", (HttpContext c, long id) =>
                {
                    var a = Acc(c);
                    lock (a)
                    {
                        if (!a.Items.TryGetValue(id, out var item) || item.Kind != name) return Results.NotFound();
                        Remove(a, id);
                    }
                    return Results.Ok();
                });
            }

            app.MapGet("/api/hives", (HttpContext c) =>
            {
                var a = Acc(c);
                lock (a) return Results.Ok(new JsonArray(a.Hives.Values.Select(HiveJson).ToArray()));
            });
            app.MapPost("/api/hives", async (HttpContext c) =>
            {
                var body = (await JsonNode.ParseAsync(c.Request.Body)).AsObject();
                var a = Acc(c);
                lock (a)
                {
                    var id = (long)body["id"];
                    if (a.Hives.TryGetValue(id, out var hive)) hive.Data = body;
                    else a.Hives[id] = new Hive { Data = body };
                }
                return Results.Ok();
            });
            app.MapPut("/api/hives/{id:long}", async (HttpContext c, long id) =>
            {
                var body = (await JsonNode.ParseAsync(c.Request.Body)).AsObject();
                var a = Acc(c);
                lock (a)
                {
                    if (!a.Hives.TryGetValue(id, out var hive)) return Results.NotFound();
                    foreach (var f in Flags.Where(f => body[f] != null)) hive.Data[f] = body[f].DeepClone();
                }
                return Results.Ok();
            });
            app.MapGet("/api/hives/{id:long}/history", (HttpContext c, long id, bool reverse = false, long from = long.MaxValue,
                                                        string attributes = "", int limit = int.MaxValue) =>
            {
                var a = Acc(c);
                lock (a)
                {
                    if (!a.Hives.TryGetValue(id, out var hive)) return Results.NotFound();
                    var samples = hive.Samples.Where(s => (long)s["time"] < from);
                    return Results.Ok(new JsonArray((reverse ? samples.Reverse() : samples).Take(limit).Select(s =>
                    {
                        var o = new JsonObject { ["time"] = s["time"].DeepClone() };
                        foreach (var n in attributes.Split(';').Where(n => n != "time" && s[n] != null)) o[n] = s[n].DeepClone();
                        return (JsonNode)o;
                    }).ToArray()));
                }
            });
            app.MapPost("/api/hives/{id:long}/history", async (HttpContext c, long id) =>
            {
                var body = await JsonNode.ParseAsync(c.Request.Body);
                var a = Acc(c);
                lock (a)
                {
                    if (!a.Hives.TryGetValue(id, out var hive)) return Results.NotFound();
                    hive.Samples.AddRange(body is JsonArray list ? list.Select(s => s.DeepClone().AsObject()) : new[] { body.AsObject() });
                    hive.Samples.Sort((x, y) => ((long)x["time"]).CompareTo((long)y["time"]));
                }
                return Results.Ok();
            });

            app.MapPost("/api/notifications/register", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                var a = Acc(c);
                lock (a) a.Registrations[form["token"]] = form["type"];
                return Results.Ok();
            });
            app.MapGet("/api/notifications", (HttpContext c) =>
            {
                var a = Acc(c);
                lock (a) return Results.Ok(a.Registrations.Select(r => new { token = r.Key, type = r.Value }).ToArray());
            });
            return app;
        }

        static Account Acc(HttpContext c) => Accounts.GetOrAdd(c.Request.Headers["X-Auth-Token"], _ => new Account());

        // Form fields carry C# property names; values are stored under the DTO's JSON names with the DTO's types.
        static JsonObject Fill(JsonObject o, Type dto, IFormCollection form)
        {
            foreach (var (name, v) in form)
                Set(o, dto, name, t => t == typeof(string) ? v.ToString() : t == typeof(bool) ? bool.Parse(v) : JsonNode.Parse(v));
            foreach (var file in form.Files)
                Set(o, dto, file.Name, _ =>
                {
                    using var m = new MemoryStream();
                    file.CopyTo(m);
                    return Convert.ToBase64String(m.ToArray());
                });
            return o;
        }

        static void Set(JsonObject o, Type dto, string name, Func<Type, JsonNode> value)
        {
            var p = dto.GetProperty(name);
            if (p != null && name != "Id")
                o[p.GetCustomAttribute<JsonPropertyAttribute>().PropertyName] = value(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
        }

        static JsonObject Tree(Account a, long id)
        {
            var item = a.Items[id];
            var o = (JsonObject)item.Data.DeepClone();
            o["id"] = id;
            foreach (var (name, k) in Kinds.Where(k => k.Value.Parent == item.Kind))
                o[k.List] = new JsonArray(a.Items.Where(c => c.Value.Kind == name && c.Value.Parent == id)
                    .Select(c => (JsonNode)new JsonObject { [k.ParentKey] = id, [k.IdKey] = c.Key, [k.Key] = Tree(a, c.Key) }).ToArray());
            return o;
        }

        static void Remove(Account a, long id)
        {
            a.Items.Remove(id);
            foreach (var child in a.Items.Where(c => c.Value.Parent == id).Select(c => c.Key).ToList()) Remove(a, child);
        }

        static JsonNode HiveJson(Hive hive)
        {
            var o = (JsonObject)hive.Data.DeepClone();
            o["text"] ??= new JsonArray();
            foreach (var (k, v) in hive.Samples.LastOrDefault() ?? new JsonObject())
                if (k != "time") o[k] = v?.DeepClone();
            var weights = hive.Samples.Where(s => s["weight"] != null).ToList();
            var last = weights.LastOrDefault();
            foreach (var (k, days) in new[] { ("weightToday", 1), ("weightWeek", 7), ("weightMonth", 30) })
            {
                var first = weights.FirstOrDefault(s => (long)s["time"] >= (long)last["time"] - days * 86400000L);
                if (first != last) o[k] = (double)last["weight"] - (double)first["weight"];
            }
            return o;
        }
    }
}
