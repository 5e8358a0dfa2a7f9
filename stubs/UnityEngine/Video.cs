// Stand-in for the Unity engine: VideoPlayer without a decoder; Prepare reports an error at once.
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
    public enum VideoTimeUpdateMode { DSPTime = 0, GameTime = 1, UnscaledGameTime = 2 }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        /// <summary>What Prepare reports: the stand-in decodes no video.</summary>
        internal const string NoDecoderMessage = "no video decoder in the stand-in";

        bool playing;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public string url { get; set; } = "";
        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
        public RenderTexture targetTexture { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public VideoTimeUpdateMode timeUpdateMode { get; set; } = VideoTimeUpdateMode.GameTime;
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => playing;
        public double time { get; set; }
        public long frame { get; set; } = -1;

        /// <summary>No decoder: raises errorReceived straight away; prepareCompleted never comes.</summary>
        public void Prepare() => errorReceived?.Invoke(this, NoDecoderMessage);

        /// <summary>Marks the player as playing; no frame is ever decoded (frame stays -1, time 0).</summary>
        public void Play() => playing = true;

        public void Pause() => playing = false;

        public void Stop()
        {
            playing = false;
            time = 0;
            frame = -1;
        }
    }
}
