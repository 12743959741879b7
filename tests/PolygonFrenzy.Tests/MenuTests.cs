/*
 * Checks the main menu: opening and closing the how-to-play and credits panels, and the audio
 * toggle pausing and resuming the background music.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Xunit;

namespace PolygonFrenzy.Tests
{
    public class MenuTests
    {
        [Fact]
        public void HowToPlayAndCreditsOpenAndCloseWithBack()
        {
            Driver d = new Driver();
            d.Do("click tbHowToPlay");
            Assert.Equal(Visibility.Visible, d.Page.gdHowToPlay.Visibility);
            d.Do("click tbBack\nclick tbCredits");
            Assert.Equal(Visibility.Collapsed, d.Page.gdHowToPlay.Visibility);
            Assert.Equal(Visibility.Visible, d.Page.gdCredits.Visibility);
            d.Do("click tbBack1");
            Assert.Equal(Visibility.Collapsed, d.Page.gdCredits.Visibility);
        }

        [Fact]
        public void AudioOffPausesTheMusicAndOnResumesIt()
        {
            Driver d = new Driver();
            // The music starts on its own, and the test allows it up to 500 ms.
            Assert.True(d.WaitFor(() => d.Page.mSoundPlayer.CurrentState == MediaElementState.Playing, 500));
            d.Do("click tbAudio");
            Assert.Equal("Audio Off", d.Page.tbAudio.Text);
            // The loop's restart after a pause waits for the audio to be on again
            d.Do("wait 1200");
            // After 1200 ms the music is still paused, not restarted by the loop.
            Assert.Equal(MediaElementState.Paused, d.Page.mSoundPlayer.CurrentState);
            d.Do("click tbAudio");
            Assert.Equal("Audio On", d.Page.tbAudio.Text);
            // The music resumes as soon as audio is turned back on, with no wait needed.
            Assert.Equal(MediaElementState.Playing, d.Page.mSoundPlayer.CurrentState);
        }
    }
}
