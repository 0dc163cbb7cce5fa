// Stand-in for the media player control (the WMPLib and AxWMPLib interop assemblies). It decodes
// no media: it keeps the URL, position and volume, and raises PlayStateChange for play (3),
// pause (2) and stop (1).
using System.Threading.Tasks;
using WMPLib;

namespace WMPLib
{
    public class WMPControls
    {
        private readonly AxWMPLib.AxWindowsMediaPlayer _owner;

        internal WMPControls(AxWMPLib.AxWindowsMediaPlayer owner)
        {
            _owner = owner;
        }

        public double currentPosition { get; set; }

        public void play()
        {
            _owner.PostPlayState(3);
        }

        public void pause()
        {
            _owner.PostPlayState(2);
        }

        public void stop()
        {
            currentPosition = 0;
            _owner.PostPlayState(1);
        }
    }

    public class WMPMedia
    {
        /// <summary>
        /// No media is decoded, so no length is known.
        /// </summary>
        public double duration
        {
            get { return 0; }
        }
    }

    public class WMPSettings
    {
        public int volume { get; set; } = 50;
    }
}

namespace AxWMPLib
{
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);

    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;

        public _WMPOCXEvents_PlayStateChangeEvent(int newState)
        {
            this.newState = newState;
        }
    }

    public class AxWindowsMediaPlayer
    {
        private Task _events = Task.FromResult(0);

        public AxWindowsMediaPlayer()
        {
            Ctlcontrols = new WMPControls(this);
            currentMedia = new WMPMedia();
            settings = new WMPSettings();
        }

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public string URL { get; set; }

        public WMPControls Ctlcontrols { get; private set; }

        public WMPMedia currentMedia { get; private set; }

        public WMPSettings settings { get; private set; }

        /// <summary>
        /// The real control raises its events from its message loop after the call that caused
        /// them has returned; here they follow, in order, on a worker thread a moment later.
        /// </summary>
        internal void PostPlayState(int newState)
        {
            lock (this)
            {
                _events = _events.ContinueWith(t =>
                {
                    Task.Delay(20).Wait();
                    _WMPOCXEvents_PlayStateChangeEventHandler handler = PlayStateChange;
                    if (handler != null)
                    {
                        handler(this, new _WMPOCXEvents_PlayStateChangeEvent(newState));
                    }
                });
            }
        }
    }
}
