// Stand-in for the LibVLC sample player component (video renderer): plays nothing, keeps URL, state and volume,
// and paints its texture with one colour per 40 ms of play time so a paused or stopped picture reads as frozen.
using LibVLCSharp;
using UnityEngine;

public class VLCPlayerExample : MonoBehaviour
{
    private const int FrameMilliseconds = 40;

    public MediaPlayer mediaPlayer = new MediaPlayer();
    private RenderTexture frame;

    // The URL last given to Open.
    public string Url { get; private set; }

    public bool IsPlaying
    {
        get { return mediaPlayer.IsPlaying; }
    }

    public long Time
    {
        get { return mediaPlayer.Time; }
    }

    // The video picture, repainted for the current play time whenever it is read.
    public RenderTexture texture
    {
        get
        {
            if (frame == null)
            {
                frame = new RenderTexture(64, 36, 0);
            }
            long index = mediaPlayer.Time / FrameMilliseconds;
            Color32 colour = new Color32((byte)index, (byte)(index >> 8), (byte)(index >> 16), 255);
            System.Array.Fill(frame.Pixels(), colour);
            return frame;
        }
    }

    public void Open(string url)
    {
        Debug.Log("VLC Open: " + url);
        Url = url;
        mediaPlayer.Stop();
        mediaPlayer.Play();
    }

    public void Play()
    {
        mediaPlayer.Play();
    }

    public void Pause()
    {
        mediaPlayer.Pause();
    }

    public void Stop()
    {
        mediaPlayer.Stop();
    }

    public void SetVolume(int volume)
    {
        mediaPlayer.SetVolume(volume);
    }

    public void SetTime(long time)
    {
        mediaPlayer.Time = time;
    }
}
