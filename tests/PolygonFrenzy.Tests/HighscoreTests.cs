/*
 * Runs the game's highscore screens against a highscore web server started in-process for each
 * test instance, with the default web proxy pointed at it so the game's own requests land there.
 * Dispose restores the saved proxy and stops the server. The get, list and post helpers call the
 * server directly and sign each query with a hash of its values followed by the salt. Tests drive
 * the page through Driver scripts and check the stored rows by parsing the XML that list returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Sterlingware.Silverlight;
using Xunit;

namespace PolygonFrenzy.Tests
{
    // The game's highscores.example reaches the service stand-in through the proxy setting
    public class HighscoreTests : IDisposable
    {
        private const string _salt = "HIGHSCORE_SALT_PLACEHOLDER";
        /// <summary>
        /// Port 0 lets the OS pick a free port, and the bound address is read back through Urls
        /// once the server has started.
        /// </summary>
        private WebApplication _server = HighscoreServer.HighscoreServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
        /// <summary>
        /// This field initializer runs before the constructor replaces the proxy, so it holds the
        /// original proxy for Dispose to put back.
        /// </summary>
        private IWebProxy _proxy = WebRequest.DefaultWebProxy;
        private HttpClient _client = new HttpClient();

        public HighscoreTests()
        {
            _server.Start();
            // Start must come first, because Urls is only read after the server is running.
            WebRequest.DefaultWebProxy = new WebProxy(_server.Urls.First());
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxy;
            _server.StopAsync().Wait();
        }

        private string get(string query)
        {
            return _client.GetStringAsync(_server.Urls.First() + "/asteroid/" + query).Result;
        }

        private string list()
        {
            // The k value hashes the range value followed by the salt, just as post hashes its
            // fields.
            return get("getHighscore.php?range=all&k=" + SHA.GetHash("all" + _salt));
        }

        private void post(string name, int score)
        {
            // The fields are joined in query order, so post("Low", 100) hashes
            // "publicLow10031.501null" followed by the salt.
            string text = "public" + name + score + "3" + "1.5" + "0" + "1" + "null";
            // A reply of "1" marks the score as accepted.
            Assert.Equal("1", get("setHighscore.php?user_id=public&user_name=" + name + "&score=" + score
                + "&level_reached=3&time_taken=1.5&num_dead=0&num_frozen=1&ip_address=null&k=" + SHA.GetHash(text + _salt)));
        }

        private static Color color(Brush brush)
        {
            // This cast throws if the foreground is not a solid colour brush.
            return ((SolidColorBrush)brush).Color;
        }

        [Fact]
        public void SubmitSendsTheScoreAndRefusesAnEmptyNameOrAnAmpersand()
        {
            Driver d = new Driver();
            d.Play();
            d.Die();
            // A game of a minute and a half
            object game = typeof(MainPage).GetField("_game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d.Page);
            // Setting the private play time to 90 seconds through reflection, before exiting,
            // fixes the time and score that get submitted.
            typeof(Game).GetField("_playTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, TimeSpan.FromSeconds(90));
            d.Do("click tbExit");
            Assert.Equal("1", d.Page.tbLevelReached1.Text);
            Assert.Equal("st", d.Page.tbStatText12.Text);
            Assert.Equal("0", d.Page.tbShotCount1.Text);
            Assert.Equal("shots in total", d.Page.tbStatText9.Text);

            // Submitting with an empty name and then with an ampersand must both be refused: the
            // panel stays open and no row is stored, and the 300 ms wait gives any stray request
            // time to arrive.
            d.Do("type txPlayerName\nclick tbSubmit\ntype txPlayerName Tom & Jerry\nclick tbSubmit\nwait 300");
            Assert.Equal(Visibility.Visible, d.Page.gdSubmitHighscore.Visibility);
            Assert.DoesNotContain("<highscore>", list());

            // Not while the highscore list is still loading: the same name goes again once it is in
            Exception thrown = null;
            // This handler records any exception that escapes while the list is still loading.
            Application.Current.UnhandledException += delegate(object sender, ApplicationUnhandledExceptionEventArgs e) { thrown = e.ExceptionObject; };
            d.Do("type txPlayerName Ann Lee\nclick tbHighscores\nclick tbBack2\nclick tbSubmit");
            Assert.Null(thrown);
            Assert.Equal(Visibility.Visible, d.Page.gdSubmitHighscore.Visibility);
            Assert.True(d.WaitFor(() => d.Page.dgHighscores.ItemsSource != null, 2000));
            d.Do("click tbSubmit");
            Assert.Equal(Visibility.Collapsed, d.Page.gdSubmitHighscore.Visibility);
            Assert.True(d.WaitFor(() => list().Contains("<highscore>"), 2000));
            XElement row = XElement.Parse(list()).Element("highscore");
            Assert.Equal("Ann Lee", (string)row.Element("user_name"));
            Assert.Equal("1", (string)row.Element("level_reached"));
            Assert.Equal("1", (string)row.Element("num_dead"));
            Assert.Equal("0", (string)row.Element("num_frozen"));
            // The 90 seconds are stored as 1.5, in minutes, and the score below works out to 7500
            // - 1500 + 2500 - 1350 = 7150.
            Assert.Equal("1.5", (string)row.Element("time_taken"));
            // Level 1, died once, never frozen, less 15 a second
            Assert.Equal(7500 - 1500 + 2500 - 15 * 90, (int)row.Element("score"));
        }

        [Fact]
        public void HighscoresListTheRangeBestFirstNumberedFromOne()
        {
            // Posting out of order shows that the ranking comes from the scores and not from the
            // order they were stored.
            post("Low", 100);
            post("High", 9000);
            post("Mid", 500);
            Driver d = new Driver();
            d.Do("click tbHighscores");
            // The list opens on Today, which is shown in red, while All Time is blue.
            Assert.Equal(Application.Current.Resources["Red"], color(d.Page.tbToday.Foreground));
            Assert.Equal(Application.Current.Resources["Blue"], color(d.Page.tbAllTime.Foreground));
            Assert.True(d.WaitFor(() => d.Page.dgHighscores.ItemsSource != null, 2000));
            List<Highscore> rows = ((IEnumerable<Highscore>)d.Page.dgHighscores.ItemsSource).ToList();
            Assert.Equal(new[] { "High", "Mid", "Low" }, rows.Select(r => r.Player));
            Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => r.N));
            // The 1.5 from post is shown as minutes and seconds, with a trailing space.
            Assert.Equal("1mins 30s ", rows[0].Time);
            Assert.Equal("3 scores", d.Page.tbNumScores.Text);
            Assert.Equal(Visibility.Collapsed, d.Page.tbLoading.Visibility);

            // Switching to All Time swaps the colours and reloads the rows; this test's fresh
            // server holds only the three posted here.
            d.Do("click tbAllTime\nwait 300");
            Assert.Equal(Application.Current.Resources["Red"], color(d.Page.tbAllTime.Foreground));
            Assert.Equal(Application.Current.Resources["Blue"], color(d.Page.tbToday.Foreground));
            Assert.Equal(3, ((IEnumerable<Highscore>)d.Page.dgHighscores.ItemsSource).Count());
            d.Do("click tbBack2");
            Assert.Equal(Visibility.Collapsed, d.Page.gdHighscores.Visibility);
        }

        [Fact]
        public void HighscoresSayWhenTheServiceCannotBeReached()
        {
            // Stopping the server first makes the game's request fail, because the proxy still
            // points at the stopped address.
            _server.StopAsync().Wait();
            Driver d = new Driver();
            d.Do("click tbHighscores");
            Assert.True(d.WaitFor(() => d.Page.tbNumScores.Text == "Couldn't load highscores. Try again in a bit", 3000));
        }
    }
}
