// Stand-in for AVPro Video's MediaPlayer: keeps the opened file and play state; nothing is decoded, so a played movie has no frames and is finished at once.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
	public interface IMediaControl
	{
		bool IsFinished();
	}

	public class MediaPlayer : MonoBehaviour, IMediaControl
	{
		public enum FileLocation
		{
			RelativeToStreamingAssetsFolder,
		}

		public FileLocation m_VideoLocation;
		public string m_VideoPath;

		private bool isOpen;
		private bool isFinished;

		public IMediaControl Control => this;

		public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
		{
			m_VideoLocation = location;
			m_VideoPath = path;
			isOpen = !string.IsNullOrEmpty(path);
			isFinished = false;
			if (isOpen && autoPlay) Play();
			return isOpen;
		}

		public void Play()
		{
			if (isOpen) isFinished = true;
		}

		public void Stop() { }

		public void CloseVideo()
		{
			isOpen = false;
			isFinished = false;
		}

		bool IMediaControl.IsFinished() => isFinished;
	}
}
