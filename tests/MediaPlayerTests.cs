/*
 * Drives the static MediaPlayer wrapper through a full play, pause, resume and stop cycle on a
 * fresh AxWindowsMediaPlayer control. Play takes the control, a URL, a tick callback and a state
 * callback. State changes are queued into a BlockingCollection so the test can wait for each one
 * in order, and ticks are counted atomically because they arrive from another thread.
 */
using System.Collections.Concurrent;
using System.Threading;
using AxWMPLib;
using FMRadio.Core;
using Xunit;

namespace Tests
{
    public class MediaPlayerTests
    {
        [Fact]
        public void PlaysPausesResumesAndStopsTheControl()
        {
            // Before any Play, the wrapper reports a volume of 80 and a position and duration of
            // 0.
            Assert.Equal(80, MediaPlayer.GetVolume());
            Assert.Equal(0, MediaPlayer.GetCurrentPosition());
            Assert.Equal(0, MediaPlayer.GetDuration());

            BlockingCollection<int> states = new BlockingCollection<int>();
            int ticks = 0;
            AxWindowsMediaPlayer player = new AxWindowsMediaPlayer();
            MediaPlayer.Play(player, "song.mp3", () => Interlocked.Increment(ref ticks), state => states.Add(state));

            Assert.Equal("song.mp3", player.URL);
            // In the Windows Media Player playState numbering, 3 is playing, 2 is paused and 1 is
            // stopped.
            Assert.Equal(3, NextState(states));
            Assert.True(SpinWait.SpinUntil(() => ticks > 0, 5000));

            MediaPlayer.Pause();
            Assert.Equal(2, NextState(states));
            // The first 300 ms lets any tick already in flight land; after that the count must
            // stay flat over the next 600 ms while playback is paused.
            Thread.Sleep(300);
            int pausedTicks = ticks;
            Thread.Sleep(600);
            Assert.Equal(pausedTicks, ticks);

            MediaPlayer.Resume();
            Assert.Equal(3, NextState(states));
            MediaPlayer.SetVolume(30);
            Assert.Equal(30, MediaPlayer.GetVolume());
            MediaPlayer.SetCurrentPosition(12.5);
            Assert.Equal(12.5, MediaPlayer.GetCurrentPosition());

            MediaPlayer.Stop();
            Assert.Equal(1, NextState(states));
        }

        /// <summary>
        /// Returns the next reported state, failing the test if none arrives within 5 seconds
        /// instead of blocking forever.
        /// </summary>
        private static int NextState(BlockingCollection<int> states)
        {
            int state;
            Assert.True(states.TryTake(out state, 5000));
            return state;
        }
    }
}
