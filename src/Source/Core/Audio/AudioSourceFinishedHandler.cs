namespace Source.Core.Audio
{
    /// <summary>
    /// Called when an audio source has finished playing its clip
    /// </summary>
    public delegate void AudioSourceFinishedHandler();
}
