namespace OTK3.sound
{
	/// File kind of a sound, which picks the MCI device type.
	enum SoundType { WAV, MP3 }
}
