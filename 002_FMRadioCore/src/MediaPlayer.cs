/*
 * Drives one shared embedded Windows Media Player control through static methods. Play must run
 * first: it keeps the first control it receives, starts the given URL or file, and arms a 250 ms
 * repeating timer. Timer ticks and the control's state changes are forwarded to the latest
 * callbacks. Pause and Stop halt the timer and Resume restarts it, while the getters fall back to
 * defaults when no control is held.
 */
using WMPLib;
using AxWMPLib;

namespace FMRadio.Core
{
    public class MediaPlayer
    {
        public delegate void MediaPlayerDelegate();
        public delegate void MediaPlayerDelegate2(int newState);

        public static void Play(AxWindowsMediaPlayer player, string urlOrPath, MediaPlayerDelegate onUpdateTimer, MediaPlayer.MediaPlayerDelegate2 onStateChange)
        {
            if (_player == null)
                _player = player;
            _player.URL = urlOrPath;
            _player.Ctlcontrols.play();
            // Removing before adding keeps exactly one subscription, even though Play runs for
            // every new track.
            _player.PlayStateChange -= Player_PlayStateChange;
            _player.PlayStateChange += Player_PlayStateChange;

            _onUpdateTimer = onUpdateTimer;
            _onStateChange = onStateChange;

            if (_updateTimer == null)
            {
                // Created only once. System.Timers.Timer raises Elapsed on a thread-pool thread,
                // so onUpdateTimer does not run on the UI thread.
                _updateTimer = new System.Timers.Timer();
                _updateTimer.Interval = 250;
                _updateTimer.Elapsed += UpdateTimerElapsed;
                _updateTimer.AutoReset = true;             
            }
            _updateTimer.Enabled = true;
        }

        /// <summary>
        /// newState is the control's numeric play state, passed through unchanged.
        /// </summary>
        public static void Player_PlayStateChange(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
        {
            if (_onStateChange != null)
                _onStateChange(e.newState);
        }

        static void UpdateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {  
            if(_onUpdateTimer!=null)
                _onUpdateTimer();
        }

        /// <summary>
        /// Pause, Resume and Stop use _player and _updateTimer directly, so they throw
        /// NullReferenceException if Play has never run.
        /// </summary>
        public static void Pause()
        {
            _player.Ctlcontrols.pause();
            _updateTimer.Enabled = false;
        }

        public static void Resume()
        {            
            _player.Ctlcontrols.play();
            _updateTimer.Enabled = true;
        }

        public static void Stop()
        {
            _player.Ctlcontrols.stop();
            _updateTimer.Enabled = false;
        }


        public static double GetCurrentPosition()
        {
            if (_player != null)
                return _player.Ctlcontrols.currentPosition;
            return 0;
        }

        public static void SetCurrentPosition(double position)
        {
            if (_player != null)
                _player.Ctlcontrols.currentPosition = position;
        }


        public static double GetDuration()
        {
            if (_player != null)
                return _player.currentMedia.duration;
            return 0;
        }


        public static int GetVolume()
        {
            if (_player != null)
                return _player.settings.volume;
            // 80 is returned when Play has not yet supplied a control.
            return 80;
        }

        public static void SetVolume(int vol)
        {
            if (_player != null)
                _player.settings.volume = vol;
        }
        
        private static AxWindowsMediaPlayer _player;
        private static System.Timers.Timer _updateTimer;
        private static MediaPlayer.MediaPlayerDelegate _onUpdateTimer;
        private static MediaPlayer.MediaPlayerDelegate2 _onStateChange;
    }
}
