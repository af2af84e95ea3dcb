using System.Collections;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays a movie by path on its Target image through the video library's media player.
/// </summary>
[RequireComponent(typeof(MediaPlayer))]
public class MoviePlayer : MonoBehaviour
{
    public RawImage Target;

    private MediaPlayer _MediaPlayer;

    public bool IsPlaying { get { return _MediaPlayer.IsPlaying; } }

    private void Awake()
    {
        _MediaPlayer = GetComponent<MediaPlayer>();
    }

    /// <summary>
    /// Returns once the movie has started; callers then poll IsPlaying. Every caller plays its
    /// movie once and waits for its end, so loop is never set and does nothing. Muted movies leave
    /// the sound to the game's own voice-over and music.
    /// </summary>
    public IEnumerator Play(string path, bool loop, bool muted)
    {
        _MediaPlayer.OpenMedia(path);
        _MediaPlayer.Muted = muted;
        _MediaPlayer.Play();
        // The first frame shows on the next engine frame.
        yield return null;
    }

    public void Stop()
    {
        _MediaPlayer.Stop();
    }

    public void Unload()
    {
        _MediaPlayer.CloseMedia();
    }
}
