namespace OTK3.sound
{
	/// <summary>
	/// A wave sound named by its file; the file is read when it is played (MciPlayer.playSound).
	/// </summary>
	class WaveData
	{
		public string path;

		public WaveData(string path)
		{
			this.path = path;
		}
	}
}
