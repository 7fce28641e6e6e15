/*
 * Chooses what to mute: audio and video together, audio only, or video only.
 */
namespace WelmeTor.Model
{
    public enum MuteType
    {
        AudioVideo,
        Audio,
        Video
    }
}
