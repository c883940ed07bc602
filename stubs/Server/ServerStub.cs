// Stand-in for the app's back-end server (not the real one). It answers the routes the app calls
// from its seed file data.json, checking each request against that data; sign-ups and password
// changes are kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data;
using Data.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class CrewRecord
    {
        public long CrewId { get; set; }
        public string Name { get; set; }
        /// <summary>Null until the crew member signs up.</summary>
        public string Email { get; set; }
        public byte[] Password { get; set; }
    }

    public class SeedData
    {
        public string Version { get; set; }
        public List<CrewRecord> Crew { get; set; }
        public List<AuthUsers> AuthUsers { get; set; }
        public List<SysProps> SysProps { get; set; }
        public List<ElmerixDatas> ElmerixDatas { get; set; }
        public List<ElmerixPictures> ElmerixPictures { get; set; }
        public List<ElmerixFavs> ElmerixFavs { get; set; }
    }

    public static class ServerStub
    {
        public static WebApplication Build(int port, string dataFile = null)
        {
            var data = JsonConvert.DeserializeObject<SeedData>(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");

            app.MapPost("/api/seafarer/login", (HttpRequest r) =>
            {
                var crew = FindCrew(data, Q(r, "email"), Q(r, "pwd"));
                return crew == null ? Reply(false, "Invalid email or password.")
                    : Reply(true, JsonConvert.SerializeObject(new { crew.CrewId, crew.Name, crew.Email }));
            });
            app.MapGet("/api/seafarer/reset", (HttpRequest r) =>
                FindCrew(data, Q(r, "email"), null) == null ? Reply(false, "Email is not registered.")
                    : Reply(true, $"A new password has been sent to {Q(r, "email")}."));
            app.MapPost("/api/seafarer/change", (HttpRequest r) =>
            {
                var crew = FindCrew(data, Q(r, "email"), Q(r, "oldPwd"));
                if (crew == null)
                    return Reply(false, "Invalid email or password.");
                crew.Password = Auth.EncryptPassword(Q(r, "newPwd"));
                return Reply(true, "Password changed.");
            });
            app.MapPost("/api/seafarer/deregisteruser", (HttpRequest r) =>
            {
                var crew = FindCrew(data, Q(r, "email"), Q(r, "pwd"));
                if (crew == null)
                    return Reply(false, "Invalid email or password.");
                crew.Email = null;
                crew.Password = null;
                return Reply(true, "Deregister successful.");
            });
            app.MapGet("/api/seafarer/verifyuser", (HttpRequest r) =>
            {
                var crew = data.Crew.FirstOrDefault(x => x.CrewId.ToString() == Q(r, "id"));
                if (crew == null)
                    return Reply(false, "Crew ID not found.");
                if (Q(r, "name") == "" || crew.Name.IndexOf(Q(r, "name"), StringComparison.OrdinalIgnoreCase) < 0)
                    return Reply(false, "Name does not match the crew record.");
                return crew.Email != null ? Reply(false, "Crew ID is already registered.") : Reply(true, "Crew verified.");
            });
            app.MapPost("/api/seafarer/signupuser", (HttpRequest r) =>
            {
                var crew = data.Crew.FirstOrDefault(x => x.CrewId.ToString() == Q(r, "id"));
                if (crew == null)
                    return Reply(false, "Crew ID not found.");
                if (crew.Email != null)
                    return Reply(false, "Crew ID is already registered.");
                if (Q(r, "email") == "" || Q(r, "pwd") == "" || FindCrew(data, Q(r, "email"), null) != null)
                    return Reply(false, "Email is missing or already used.");
                crew.Email = Q(r, "email");
                crew.Password = Auth.EncryptPassword(Q(r, "pwd"));
                return Reply(true, crew.Name);
            });
            app.MapPost("/api/elmerix/setup/resetadd", async (HttpRequest r) =>
            {
                string email = r.HasFormContentType ? (await r.ReadFormAsync())["email"].ToString() : "";
                bool known = email != "" && (FindCrew(data, email, null) != null || data.AuthUsers.Any(x => Same(x.Email, email)));
                return known ? Reply(true, $"A password reset link has been sent to {email}.") : Reply(false, "Email is not registered.");
            });
            app.MapPost("/api/{module}/setup/syncdown", (string module, SyncDownloadRequest req) => SyncDown(data, module, req));
            app.MapGet("/api/file", (HttpRequest r) =>
            {
                byte[] bytes = null;
                if (Q(r, "source") == ((int)Constant.SysAppId.Elmerix).ToString())
                {
                    bytes = Q(r, "data").Equals("true", StringComparison.OrdinalIgnoreCase)
                        ? data.ElmerixDatas.FirstOrDefault(x => x.RecordId.ToString() == Q(r, "id"))?.FileData
                        : data.ElmerixPictures.FirstOrDefault(x => x.RecordId.ToString() == Q(r, "id"))?.FileData;
                }
                return bytes == null ? Results.NotFound() : Results.Bytes(bytes, "application/octet-stream");
            });
            app.MapGet("/api/common/version", () => Json(data.Version));
            return app;
        }

        /// <summary>A form field of a posted form (a password is never sent in the address), else a query value.</summary>
        static string Q(HttpRequest r, string key) => (r.HasFormContentType ? r.Form[key] : r.Query[key]).ToString();

        static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The registered crew record with that email (and password, unless null).</summary>
        static CrewRecord FindCrew(SeedData data, string email, string pwd) =>
            data.Crew.FirstOrDefault(x => Same(x.Email, email) && (pwd == null || (x.Password != null && x.Password.SequenceEqual(Auth.EncryptPassword(pwd)))));

        static IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json");

        static IResult Reply(bool success, string reason) => Json(new { success, reason });

        static IResult SyncDown(SeedData data, string module, SyncDownloadRequest req)
        {
            bool Since(DateTime? lastEdit) => req.since == null || lastEdit > req.since;
            IEnumerable<object> rows;
            switch ($"{module.ToLowerInvariant()}/{req.table}")
            {
                case "common/AuthUsers": rows = data.AuthUsers.Where(x => Since(x.LastEdit)); break;
                case "common/AuthUsers.record": rows = data.AuthUsers.Where(x => x.RecordId == req.id); break;
                case "common/SysProps": rows = data.SysProps.Where(x => Since(x.LastEdit)); break;
                case "elmerix/ElmerixDatas": rows = data.ElmerixDatas.Where(x => Since(x.LastEdit)).Select(WithoutBytes); break;
                case "elmerix/ElmerixDatas.record": rows = data.ElmerixDatas.Where(x => x.RecordId == req.id); break;
                case "elmerix/ElmerixPictures": rows = data.ElmerixPictures.Where(x => Since(x.LastEdit)).Select(WithoutBytes); break;
                case "elmerix/ElmerixFavs": rows = data.ElmerixFavs.Where(x => x.UserId == req.id); break;
                default: return Results.BadRequest($"Unknown table {req.table}.");
            }
            return Json(rows.Select(x => new SyncResponse { table = req.table, id = (long)(JObject.FromObject(x)["RecordId"] ?? 0), data = JsonConvert.SerializeObject(x) }).ToList());
        }

        static object WithoutBytes(object row)
        {
            var copy = JObject.FromObject(row);
            copy["FileData"] = null;
            copy.Remove("FileDataSmall");
            return copy;
        }
    }
}
