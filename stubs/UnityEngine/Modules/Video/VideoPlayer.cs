// Stands in for the Unity engine (Video): a player with no decoder; a clip whose file exists prepares on the next frame and ends on the frame after it starts.
using System.IO;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public string url;
        public RenderTexture targetTexture;

        bool preparing;
        bool playing;

        public bool isPrepared { get; private set; }

        /// <summary>A missing file never prepares, as Unity reports an error for it instead.</summary>
        public void Prepare()
        {
            preparing = !isPrepared && File.Exists(url);
        }

        public void Play()
        {
            Prepare();
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            preparing = false;
            isPrepared = false;
        }

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            else if (playing && isPrepared)
            {
                playing = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
