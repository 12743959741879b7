// Stand-in for the game's highscore web service; scores are kept in memory only.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace HighscoreServer
{
    public static class HighscoreServer
    {
        private const string _salt = "HIGHSCORE_SALT_PLACEHOLDER";

        // Row fields, in the order they are hashed and listed
        private static readonly string[] _fields =
            { "user_id", "user_name", "score", "level_reached", "time_taken", "num_dead", "num_frozen", "ip_address" };

        private sealed class Row
        {
            public DateTime Arrived;
            public long Score;
            public string[] Values;
        }

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            // Each app keeps its own rows
            List<Row> rows = new List<Row>();
            WebApplication app = builder.Build();
            app.MapGet("/asteroid/setHighscore.php", (HttpRequest request) => setHighscore(rows, request));
            app.MapGet("/asteroid/getHighscore.php", (HttpRequest request) => getHighscore(rows, request));
            return app;
        }

        private static string setHighscore(List<Row> rows, HttpRequest request)
        {
            string[] values = new string[_fields.Length];
            string text = "";
            for (int i = 0; i < _fields.Length; i++)
            {
                values[i] = request.Query[_fields[i]].ToString();
                text += values[i];
            }
            if (!keyMatches(request, text))
            {
                return "-1";
            }
            long.TryParse(values[2], out long score);
            lock (rows)
            {
                rows.Add(new Row { Arrived = DateTime.UtcNow, Score = score, Values = values });
            }
            return "1";
        }

        private static string getHighscore(List<Row> rows, HttpRequest request)
        {
            string range = request.Query["range"].ToString();
            DateTime since = DateTime.MinValue;
            if (range == "today")
            {
                since = DateTime.Today.ToUniversalTime();
            }
            else if (range == "week" || range == "month")
            {
                since = DateTime.UtcNow.AddDays(range == "week" ? -7 : -30);
            }
            else if (range != "all")
            {
                return "-1";
            }
            if (!keyMatches(request, range))
            {
                return "-1";
            }

            // Rows in range, best score first (ties keep arrival order)
            List<Row> picked = new List<Row>();
            lock (rows)
            {
                foreach (Row row in rows)
                {
                    if (row.Arrived < since)
                    {
                        continue;
                    }
                    int at = picked.Count;
                    while (at > 0 && picked[at - 1].Score < row.Score)
                    {
                        at--;
                    }
                    picked.Insert(at, row);
                }
            }

            XElement root = new XElement("highscores");
            foreach (Row row in picked)
            {
                XElement item = new XElement("highscore");
                for (int i = 0; i < _fields.Length; i++)
                {
                    item.Add(new XElement(_fields[i], row.Values[i]));
                }
                root.Add(item);
            }
            // No indentation: each start tag is directly followed by its text
            return root.ToString(SaveOptions.DisableFormatting);
        }

        private static bool keyMatches(HttpRequest request, string text)
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(text + _salt));
            return request.Query["k"].ToString() == Convert.ToHexStringLower(hash);
        }
    }
}
