/*
 * Hosts the game and its menus, and talks to a web high-score service. The constructor builds the
 * Game at level 15 with commentary off, hooks it to a GameLoop that calls Game.Update on every
 * tick, and wires each menu text block to its click handler. The Game calls back into
 * DoLevelBegin, DoLevelComplete, DoSkillCommentary and DoGameOver; their storyboards finish in
 * handlers that clear IsPaused and IsMenuActive or load the next level. One shared WebClient
 * carries both score downloads and score submissions, and each of its responses lands in
 * onWebClientDownloadComplete.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Sterlingware.Silverlight;
using System.Windows.Browser;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;

namespace PolygonFrenzy
{
    public partial class MainPage : UserControl
    {
        // WEB URL
        private const string _hsGetRangeUrl = "http://highscores.example/asteroid/getHighscoreRange.php?";
        private const string _hsGetUrl = "http://highscores.example/asteroid/getHighscore.php?";
        private const string _hsSetUrl = "http://highscores.example/asteroid/setHighscore.php?";

        // GAME COMPONENT
        Game _game;
        /// <summary>
        /// Drives the per-frame update; it holds no game state itself and only forwards elapsed
        /// time to _game.
        /// </summary>
        GameLoop _gameLoop;

        // KEYPRESS HANDLER
        public static KeyHandler KeyHandler;

        // WEB COMPONENT
        private WebClient _webClient;

        /// <summary>
        /// Set true while a level-begin animation plays and cleared when it completes.
        /// </summary>
        public bool IsPaused { get; set; }
        /// <summary>
        /// Set true whenever an overlay or animation (menu, game over, level begin or complete,
        /// submit screen) is up, and false when play resumes.
        /// </summary>
        public bool IsMenuActive { get; set; }

        public int CurrentScore { get; set; }

        public static bool IsAudioEnabled { get; set; }
        /// <summary>
        /// Used only to pick one of two skill-commentary phrases.
        /// </summary>
        private Random _rand = new Random();

        public MainPage()
        {
            // Required to initialize variables
            InitializeComponent();

            // The game is loaded and started at level 15 without commentary before any player
            // exists; onPlayClick later replaces this with level 1.
            _game = new Game(gameCanvas, this);
            _game.Load();
            _game.NewLevel(15, false); //level, showCommentary

            _gameLoop = new GameLoop();
            _gameLoop.Attach(gameCanvas);
            _gameLoop.Update += new GameLoop.UpdateDelegate(onGameLoopUpdate);

            // Create new web component
            _webClient = new WebClient();
            // Downloads and score submissions share this one handler, so every response, whatever
            // the request, passes through the same checks.
            _webClient.DownloadStringCompleted += onWebClientDownloadComplete;

            // Enable audio on default
            IsAudioEnabled = true;

            // EVENT HANDLERS
            Loaded += new RoutedEventHandler(onPageLoaded);
            tbClickToPlay.MouseLeftButtonUp += new MouseButtonEventHandler(onPlayClick);
            tbRetry.MouseLeftButtonUp += new MouseButtonEventHandler(onRetryClick);
            tbExit.MouseLeftButtonUp += new MouseButtonEventHandler(onExitClick);
            tbHowToPlay.MouseLeftButtonUp += new MouseButtonEventHandler(onHowToPlayClick);
            tbCredits.MouseLeftButtonUp += new MouseButtonEventHandler(onCreditsClick);
            
            tbBack.MouseLeftButtonUp += new MouseButtonEventHandler(onBackClick);
            tbBack1.MouseLeftButtonUp += new MouseButtonEventHandler(onBack1Click);
            tbBack2.MouseLeftButtonUp += new MouseButtonEventHandler(onBack2Click);
            tbBack3.MouseLeftButtonUp += new MouseButtonEventHandler(onBack3Click);
            
            tbAudio.MouseLeftButtonUp += new MouseButtonEventHandler(onAudioClick);
            tbHighscores.MouseLeftButtonUp += new MouseButtonEventHandler(onHighscoresClick);
            tbSubmit.MouseLeftButtonUp += new MouseButtonEventHandler(onSubmitClick);
            mSoundPlayer.CurrentStateChanged += new RoutedEventHandler(onMediaStateChanged);
            tbSkillCommentAnimation.Completed += new EventHandler(onSkillCommentAnimationComplete);
            
            tbToday.MouseLeftButtonUp += new MouseButtonEventHandler(onTodayClick);
            tbThisWeek.MouseLeftButtonUp += new MouseButtonEventHandler(onWeekClick);
            tbThisMonth.MouseLeftButtonUp += new MouseButtonEventHandler(onMonthClick);
            tbAllTime.MouseLeftButtonUp += new MouseButtonEventHandler(onAllTimeClick);
        }

        private void onGameLoopUpdate(TimeSpan elapsedTime)
        {
            // Guards against a tick arriving while _game is null.
            if (_game != null) _game.Update(elapsedTime);
        }

        private void onPageLoaded(object sender, RoutedEventArgs e)
        {
            // Highscore datagrid, change selected index to none
            dgHighscores.SelectedIndex = -1;

            // Main menu animation
            IsMenuActive = true;
            // The title animation loops until the page is gone; nothing here stops it.
            TitleStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            TitleStoryboard.Begin();

            // Gives the plug-in keyboard focus in the browser so key presses reach the game
            // without a first click.
            HtmlPage.Plugin.Focus();
        }

        private void onMediaStateChanged(object sender, RoutedEventArgs e)
        {// http://forums.silverlight.net/forums/t/156792.aspx
            // Pausing the music from onAudioClick also lands here; the restart is still skipped
            // then, because onMusicDelayComplete checks IsAudioEnabled.
            if (mSoundPlayer.CurrentState == MediaElementState.Paused || mSoundPlayer.CurrentState == MediaElementState.Stopped)
            {
                // An empty storyboard with a one-second duration serves only as a timer, so the
                // track restarts after a short gap.
                Storyboard musicDelayAnimation = new Storyboard(); // prevents the music looping artifact
                musicDelayAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
                musicDelayAnimation.Completed += new EventHandler(onMusicDelayComplete);
                musicDelayAnimation.Begin();
            }
        }

        private void onMusicDelayComplete(object sender, EventArgs e)
        {
            if (IsAudioEnabled)
            {
                // Rewinds to the start so the track loops from the beginning, not from where it
                // stopped.
                mSoundPlayer.Position = TimeSpan.Zero;
                mSoundPlayer.Play();
            }
        }

        // //// EVENT HANDLERS //// //

        private void onPlayClick(object sender, MouseButtonEventArgs e)
        {
            // The player is loaded before NewLevel(1, true) replaces the level-15 game with level
            // 1, this time with commentary on.
            _game.LoadPlayer();
            _game.NewLevel(1, true);

            // set main menu invis
            gdMainMenu.Visibility = Visibility.Collapsed;

            // enable timer, powerbar, key guide
            tbPlayTime.Visibility = Visibility.Visible;
            rPowerBar.Visibility = Visibility.Visible;
            spKeyGuide.Visibility = Visibility.Visible;

            IsMenuActive = false;

            // A new KeyHandler is created and attached on each Play click; it is static, so the
            // Game and other code reach it through MainPage.KeyHandler.
            KeyHandler = new KeyHandler();
            KeyHandler.Attach(this);
        }

        private void onExitClick(object sender, MouseButtonEventArgs e)
        {
            // set game over screen invis
            gdGameOver.Visibility = Visibility.Collapsed;

            // disable timer, powerbar, key guide
            tbPlayTime.Visibility = Visibility.Collapsed;
            rPowerBar.Visibility = Visibility.Collapsed;
            spKeyGuide.Visibility = Visibility.Collapsed;
            
            // request submit highscore screen, main menu
            gdMainMenu.Visibility = Visibility.Visible;
            // The summary fields are filled in before _game.Clear and NewLevel(15) run below, so
            // they show the finished run and not the restarted game.
            tbLevelReached1.Text = _game.Level.ToString();
            tbFreezeCount1.Text = _game.FreezeCount.ToString();
            tbShotCount1.Text = _game.ShotCount.ToString();
            tbStatText9.Text = _game.ShotCount == 1 ? "shot" : "shots in total";
            tbStatText11.Text = _game.FreezeCount == 1 ? "time" : "times";
            // Ordinal suffix for the level number: 1 gives "st", 2 "nd", 3 "rd", and any other
            // level, 21 included, gives "th".
            if (_game.Level == 1) tbStatText12.Text = "st";
            else if (_game.Level == 2) tbStatText12.Text = "nd";
            else if (_game.Level == 3) tbStatText12.Text = "rd";
            else tbStatText12.Text = "th";
            gdSubmitHighscore.Visibility = Visibility.Visible;
            // Re-enables the name box, which onSubmitClick disables after a submit.
            txPlayerName.IsEnabled = true;
            IsMenuActive = true;

            // game restart
            _game.Clear();
            _game.NewLevel(15, false);
        }

        private void onRetryClick(object sender, MouseButtonEventArgs e)
        {
            IsMenuActive = false;
            gdGameOver.Visibility = Visibility.Collapsed;

            // game reset
            _game.Reset();
        }

        private void onLevelCompleteAnimationComplete(object sender, EventArgs e)
        {
            // Sounds are cleared before the end-game screen is shown or the next level loads.
            _game.ClearSounds();

            // Level Complete animation cleanup
            tbCompleteSTransform.ScaleX = 0;
            tbCompleteSTransform.ScaleY = 0;

            // Levels 24 and above end the game here; below that LoadNext advances one level and
            // play resumes.
            if (_game.Level >= 24)
            {
                // User successfully got through everything, game complete
                gdEndGame.Visibility = Visibility.Visible;
            }
            else
            {
                _game.LoadNext();
                IsMenuActive = false;
            }
        }

        private void onLevelBeginAnimationComplete(object sender, EventArgs e)
        {
            // Unpauses once the "Level N" banner has finished, pairing with IsPaused = true in
            // DoLevelBegin.
            IsPaused = false;

            // Level Begin animation cleanup
            tbLevelSTransform.ScaleX = 0;
            tbLevelSTransform.ScaleY = 0;
            IsMenuActive = false;
        }

        //// INFO PAGES OPENERS AND CLOSERS //// 
        #region InfoScreen

            private void onHowToPlayClick(object sender, MouseButtonEventArgs e)
            {
                // show help info
                gdHowToPlay.Visibility = Visibility.Visible;
            }

            /// <summary>
            /// Each Back button only hides its own panel; the main menu stays visible underneath.
            /// </summary>
            private void onBackClick(object sender, MouseButtonEventArgs e)
            {
                // close help info
                gdHowToPlay.Visibility = Visibility.Collapsed;
            }
            
            private void onBack1Click(object sender, MouseButtonEventArgs e)
            {
                // Close credits page
                gdCredits.Visibility = Visibility.Collapsed;
            }

            private void onBack2Click(object sender, MouseButtonEventArgs e)
            {
                // Close highscores page
                gdHighscores.Visibility = Visibility.Collapsed;
            }

            /// <summary>
            /// Unlike the other Back buttons, closing the submit screen also clears IsMenuActive.
            /// </summary>
            private void onBack3Click(object sender, MouseButtonEventArgs e)
            {
                // Close submit scores page
                gdSubmitHighscore.Visibility = Visibility.Collapsed;
                IsMenuActive = false;
            }

            private void onCreditsClick(object sender, MouseButtonEventArgs e)
            {
                // Show credits info
                gdCredits.Visibility = Visibility.Visible;
            }

        #endregion InfoScreen

        /// <summary>
        /// Toggles audio for the whole app, since IsAudioEnabled is static, and shows the new state
        /// on the button.
        /// </summary>
        private void onAudioClick(object sender, MouseButtonEventArgs e)
        {
            IsAudioEnabled = !IsAudioEnabled;

            if (IsAudioEnabled)
            {
                mSoundPlayer.Play();
                tbAudio.Text = "Audio On";
            }
            else
            {
                // Pause is called only while playing; the resulting state change still runs
                // onMediaStateChanged, which will not restart the music while audio is off.
                if (mSoundPlayer.CurrentState == MediaElementState.Playing) mSoundPlayer.Pause();
                tbAudio.Text = "Audio Off";
            }
        }

        private void onHighscoresClick(object sender, MouseButtonEventArgs e)
        {
            // The selected range tab is shown red and the others blue; opening the page always
            // selects Today.
            tbToday.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Red"]);
            tbThisWeek.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbThisMonth.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbAllTime.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            // The old grid contents are dropped so a stale list is never shown while the new
            // request runs.
            dgHighscores.ItemsSource = null;
            tbLoading.Visibility = Visibility.Visible;
            getScores(0);
            gdHighscores.Visibility = Visibility.Visible;
            tbLoadingAnimation.Begin();
        }

        private void onWebClientDownloadComplete(object sender, DownloadStringCompletedEventArgs e)
        {
            // "-1" from the service, a transport error, a cancellation or a null result all show
            // the same retry message and leave the grid empty.
            if (e.Error != null || e.Cancelled || e.Result == null || e.Result == "-1")
            {
                tbNumScores.Text = "Couldn't load highscores. Try again in a bit";
                return;
            }

            // A reply of two characters or fewer is not parsed, and the loading text stays
            // visible.
            if (e.Result.Length > 2)
            {
                dgHighscores.ItemsSource = processScores(e.Result);

                tbLoading.Visibility = Visibility.Collapsed;
            }
        }

        private void onSubmitClick(object sender, MouseButtonEventArgs e)
        {
            // The submit is ignored for an empty name, for a name containing "&", or while the
            // WebClient is still busy with another request.
            if (string.IsNullOrEmpty(txPlayerName.Text) || txPlayerName.Text.Contains("&") || _webClient.IsBusy) return;

            sendScore(txPlayerName.Text);

            gdSubmitHighscore.Visibility = Visibility.Collapsed;
            // Disabling the name box keeps a second submit of the same run from being sent until
            // onExitClick enables it again.
            txPlayerName.IsEnabled = false;
        }       

        private void onSkillCommentAnimationComplete(object sender, EventArgs e)
        {
            // Restore document (clean up)
            tbSkillCommentSTransform.ScaleX = 0;
            // Resets the comment so it is hidden again before the next DoSkillCommentary.
            tbSkillCommentSTransform.ScaleY = 0;
            tbSkillComment.Opacity = 1;
        }

        /// <summary>
        /// The four range tabs differ only in which one turns red and in the type passed to
        /// getScores: 0 today, 1 week, 2 month, 3 all.
        /// </summary>
        private void onAllTimeClick(object sender, MouseButtonEventArgs e)
        {
            tbAllTime.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Red"]);
            tbToday.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbThisWeek.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbThisMonth.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            getScores(3);
        }

        private void onWeekClick(object sender, MouseButtonEventArgs e)
        {
            tbThisWeek.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Red"]);
            tbToday.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbThisMonth.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbAllTime.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            getScores(1);
        }

        private void onMonthClick(object sender, MouseButtonEventArgs e)
        {
            tbThisMonth.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Red"]);
            tbToday.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbThisWeek.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbAllTime.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            getScores(2);
        }

        private void onTodayClick(object sender, MouseButtonEventArgs e)
        {
            tbToday.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Red"]);
            tbThisWeek.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbThisMonth.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            tbAllTime.Foreground = new SolidColorBrush((Color)Application.Current.Resources["Blue"]);
            getScores(0);
        }

        private void onPlayerNameTextboxGotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the current text so typing replaces it.
            txPlayerName.SelectAll();
        }

        // //// OTHER METHODS //// //
        #region WebOperations

            // get a list of highscores//
            private void getScores(int type)
            {
                // Maps type to a range word; 0 and any value other than 1, 2 or 3 fall back to
                // "today".
                string range = "today"; // 0

                if (type == 1) range = "week";
                else if (type == 2) range = "month";
                else if (type == 3) range = "all";

                string rangeQueryString = "range=" + range + "&";
                // The k parameter is the SHA hash of the range word followed by a fixed suffix, so
                // the service can check that the range was not changed on its way.
                string hashQueryString = "k=" + SHA.GetHash(range + "HIGHSCORE_SALT_PLACEHOLDER");

                string url = _hsGetUrl + rangeQueryString + hashQueryString;

                // When the client is busy the request is dropped silently, so a tab clicked during
                // a load shows its colour change but fetches nothing.
                if (!_webClient.IsBusy) _webClient.DownloadStringAsync(new Uri(url));
            }

            // calculate the score
            private int calculateScore()
            {
                int levelReached = _game.Level;
                // One is added to DeadCount before scoring, while sendScore reports the raw
                // DeadCount in num_dead.
                int died = _game.DeadCount + 1; //for Level1
                int frozen = _game.FreezeCount;
                float time = (float)_game.TimeTaken.TotalSeconds;

                // Example: level 5, DeadCount 1 (died 2), frozen 1, 100 seconds gives 37500 + 4500
                // + 10000 - 1500 = 50500; the level terms can go negative and time is subtracted
                // without a floor, so the result can be below zero.
                return (levelReached * 7500) + ((levelReached - died) * 1500) + ((levelReached-frozen) * 2500) - (int)(time * 15);
            }

            // send score to service
            private void sendScore(string username)
            {
                int score = calculateScore();
                int levelReached = _game.Level;
                int died = _game.DeadCount;
                int frozen = _game.FreezeCount;
                // Time is sent in minutes, which processScores turns back into a TimeSpan with
                // FromMinutes.
                double timeTaken = _game.TimeTaken.TotalMinutes;

                // The name is URL-encoded here; onSubmitClick has already refused names with "&".
                string queryString = "user_id=" + "public" + "&user_name=" + HttpUtility.UrlEncode(username) + "&score=" + score + "&level_reached=" + levelReached + "&time_taken=" + timeTaken.ToString(CultureInfo.InvariantCulture) + "&num_dead=" + died + "&num_frozen=" + frozen + "&ip_address=" + "null" + "&";
                // The hash covers the same values in the same order as the query string, using the
                // raw, unencoded name and the invariant-culture time, so the two must be changed
                // together.
                string hashQueryString = "k=" + SHA.GetHash("public" + username + score.ToString() + levelReached.ToString() + timeTaken.ToString(CultureInfo.InvariantCulture) + died.ToString() + frozen.ToString() + "null" + "HIGHSCORE_SALT_PLACEHOLDER");

                string url = _hsSetUrl + queryString + hashQueryString;

                // Unlike getScores, this call does not check IsBusy itself; onSubmitClick does
                // that before calling it.
                _webClient.DownloadStringAsync(new Uri(url));
            }

            /// <summary>
            /// Reads the service XML and builds one Highscore each time player, score, level, died
            /// and frozen have all been seen; time is optional and is not reset unless a record is
            /// emitted.
            /// </summary>
            private List<Highscore> processScores(string data)
            {
                List<Highscore> rList = new List<Highscore>();

                using (XmlReader reader = XmlReader.Create(new StringReader(data)))
                {
                    int startPosition = 0;
                    string _strScore = "";
                    string _strStartPosition = "";
                    string _strPlayer = "";
                    string _strLevel = "";
                    string _strFrozen = "";
                    string _strTime = "";
                    string _strDied = "";

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "user_id")
                            {
                                // ReadStartElement moves the reader onto the element's text, so
                                // Value on the next line is that text; user_id and ip_address are
                                // read past and ignored.
                                reader.ReadStartElement();
                            }
                            else if (reader.Name == "user_name")
                            {
                                reader.ReadStartElement();
                                _strPlayer = reader.Value;
                            }
                            else if (reader.Name == "score")
                            {
                                reader.ReadStartElement();
                                _strScore = reader.Value;
                            }
                            else if (reader.Name == "level_reached")
                            {
                                reader.ReadStartElement();
                                _strLevel = reader.Value;
                            }
                            else if (reader.Name == "time_taken")
                            {
                                reader.ReadStartElement();
                                _strTime = reader.Value;

                                // The time is converted as soon as it is read, for example 1.5
                                // minutes becomes 90 seconds and then "1mins 30s "; a value that
                                // is not a number makes double.Parse throw.
                                TimeSpan t = TimeSpan.FromMinutes(double.Parse(_strTime, CultureInfo.InvariantCulture));
                                _strTime = getTimeString(t);
                            }
                            else if (reader.Name == "num_dead")
                            {
                                reader.ReadStartElement();
                                _strDied = reader.Value;
                            }
                            else if (reader.Name == "num_frozen")
                            {
                                reader.ReadStartElement();
                                _strFrozen = reader.Value;
                            }
                            else if (reader.Name == "ip_address")
                            {
                                reader.ReadStartElement();
                            }
                            else if (reader.Name == "StartPosition")
                            {
                                reader.ReadStartElement();
                                _strStartPosition = reader.Value;
                                // This start position is parsed but overwritten after the loop, so
                                // it does not affect the numbering.
                                startPosition = int.Parse(_strStartPosition);
                            }
                        }

                        // This check runs after every Read, so a record is added once its last
                        // required field arrives; a time_taken coming after that field is kept and
                        // goes into the next record.
                        if (!string.IsNullOrEmpty(_strPlayer) && !string.IsNullOrEmpty(_strScore) && !string.IsNullOrEmpty(_strLevel) && !string.IsNullOrEmpty(_strDied) && !string.IsNullOrEmpty(_strFrozen))
                        {
                            // Each int.Parse throws if the service sends a non-numeric value,
                            // which aborts the whole list.
                            rList.Add(new Highscore
                            {
                                Player = _strPlayer,
                                Score = int.Parse(_strScore),
                                Level = int.Parse(_strLevel),
                                Time = _strTime,
                                Died = int.Parse(_strDied),
                                Frozen = int.Parse(_strFrozen)
                            });

                            // Clearing every field makes the next record start empty, so values
                            // never mix between entries.
                            _strPlayer = "";
                            _strLevel = "";
                            _strTime = "";
                            _strScore = "";
                            _strDied = "";
                            _strFrozen = "";
                        }
                    }

                    startPosition = rList.Count;
                    // Ranks run 1..Count in document order: with three entries index 2 gets 3,
                    // index 1 gets 2, index 0 gets 1.
                    for (int i = rList.Count - 1; i >= 0; i--) rList[i].N = startPosition--;

                    tbNumScores.Text = rList.Count + " scores";
                }

                return rList;
            }

            /// <summary>
            /// Builds the text from the non-zero parts only, so a zero span gives an empty string
            /// and days are never shown.
            /// </summary>
            private string getTimeString(TimeSpan t)
            {
                string strTime = "";

                if (t.Hours > 0) strTime += (t.Hours).ToString() + "hrs ";
                if (t.Minutes > 0) strTime += t.Minutes.ToString() + "mins ";
                if (t.Seconds > 0) strTime += t.Seconds.ToString() + "s ";
                if (t.Milliseconds > 0) strTime += t.Milliseconds.ToString() + "ms";

                return strTime;
            }

        #endregion WebOperations

        #region GameComponent
            /// <summary>
            /// Called by the game; it fills the game-over stats, and Retry or Exit then close that
            /// screen.
            /// </summary>
            public void DoGameOver()
            {
                tbLevelReached.Text = _game.Level.ToString();
                tbFreezeCount.Text = _game.FreezeCount.ToString();
                tbShotCount.Text = _game.ShotCount.ToString();
                // The text after the shot count is singular only for exactly one shot, and the
                // same holds for the freeze count.
                tbStatText2.Text = _game.ShotCount == 1 ? "shot" : "shots in total";
                tbStatText4.Text = _game.FreezeCount == 1 ? "time" : "times";

                gdGameOver.Visibility = Visibility.Visible;
                IsMenuActive = true;
            }

            public void DoLevelComplete()
            {
                IsMenuActive = true;
                // animation
                var storyboard = Animator.Animate(tbCompleteSTransform, new PropertyPath("(ScaleTransform.ScaleX)"), 0, 1.0, 1, 2, false);
                Animator.Animate(tbCompleteSTransform, new PropertyPath("(ScaleTransform.ScaleY)"), 0, 1.0, 1, 2, false);

                storyboard.Completed += new EventHandler(onLevelCompleteAnimationComplete);
            }

            /// <summary>
            /// Holds the game paused and the menu flag set until the banner animation ends in
            /// onLevelBeginAnimationComplete.
            /// </summary>
            public void DoLevelBegin(int level) // jiayou! 加油!
            {
                IsMenuActive = true;
                IsPaused = true;

                // Shows the level number passed in by the caller, not _game.Level.
                tbLevel.Text = "Level " + (level).ToString();

                // animation
                var storyboard = Animator.Animate(tbLevelSTransform, new PropertyPath("(ScaleTransform.ScaleX)"), 0, 1.0, 1, 0, false);
                Animator.Animate(tbLevelSTransform, new PropertyPath("(ScaleTransform.ScaleY)"), 0, 1.0, 1, 0, false);

                storyboard.Completed += new EventHandler(onLevelBeginAnimationComplete);
            }

            /// <summary>
            /// Picks one of two phrases at random for combos of 2, 3, 4, 5 and above 5; a combo
            /// below 2 leaves the text empty but still plays the animation.
            /// </summary>
            public void DoSkillCommentary(int combo)
            {
                string str = "";

                if (combo == 2)
                {
                    str = (_rand.NextDouble() > 0.5) ? "nice double" : "sweet combo!";
                }
                else if (combo == 3)
                {
                    str = (_rand.NextDouble() > 0.5) ? "sweet combo" : "ace";
                }
                else if (combo == 4)
                {
                    str = (_rand.NextDouble() > 0.5) ? "skill show!!" : "awesome!!";
                }
                else if (combo == 5)
                {
                    str = (_rand.NextDouble() > 0.5) ? "maverick!!" : "extreme combo";
                }
                else if (combo > 5)
                {
                    str = (_rand.NextDouble() > 0.5) ? "woooaahhhh!!!" : "unstoppable!!!";
                }

                tbSkillComment.Text = str;
                // Stopping first lets a new combo restart an animation that is still running
                // instead of being ignored.
                tbSkillCommentAnimation.Stop();
                tbSkillCommentAnimation.Begin(); // A.k.a. begin over
            }
        #endregion GameComponent 
    }
}
