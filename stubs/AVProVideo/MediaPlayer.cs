// Stand-in for the AVPro Video renderer: a media player that opens a movie by path and plays it.
// The movie files are missing art, so every movie is a blank placeholder that plays for
// BlankMovieLength seconds of engine time (0 unless a host sets it).
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        public static float BlankMovieLength { get; set; }

        float _StartedAt = float.NaN;

        public string MediaPath { get; private set; }
        public bool Muted { get; set; }

        public void OpenMedia(string path)
        {
            MediaPath = path;
            _StartedAt = float.NaN;
        }

        public void Play() { if (MediaPath != null) _StartedAt = Time.time; }
        public void Stop() => _StartedAt = float.NaN;

        public void CloseMedia()
        {
            Stop();
            MediaPath = null;
        }

        public bool IsPlaying => !float.IsNaN(_StartedAt) && Time.time - _StartedAt < BlankMovieLength;
    }
}
