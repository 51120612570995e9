namespace Source.Core.Audio
{
    /// <summary>
    /// Called when an internal audio event has played its clip
    /// </summary>
    /// <param name="audioEvent">the internal audio event that played</param>
    public delegate void AudioEventPlayedHandler(IInternalAudioEvent audioEvent);
}
