namespace Source.Core.Audio
{
	public enum AudioModeType
	{
		Loopable,		// intro, loop and outro clips
		Random,			// one clip picked at random
		RandomlyUnique,	// every clip once, in random order
		Sequence,		// the clips one after another
		Simultaneously	// all clips at once
	}
}
