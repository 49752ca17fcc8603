/*
 * Plays an audio file through NAudio. The output device and file reader are created on demand and
 * both are released when playback stops, so the next PlayAudio call starts fresh.
 */
using NAudio.Wave;

namespace RespectMoneyPower.Helpers
{
    public class AudioPlayer
    {
        private WaveOutEvent outputDevice;
        private AudioFileReader audioFile;

        /// <summary>
        /// While a file is still loaded, fileName is ignored and the current file is played again.
        /// </summary>
        public void PlayAudio(string fileName)
        {
            if (outputDevice == null)
            {
                outputDevice = new WaveOutEvent();
                outputDevice.PlaybackStopped += OnPlaybackStopped;
            }

            if (audioFile == null)
            {
                audioFile = new AudioFileReader(fileName);
                outputDevice.Init(audioFile);
            }

            outputDevice.Play();
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs args)
        {
            outputDevice.Dispose();
            outputDevice = null;
            audioFile.Dispose();
            audioFile = null;
        }
    }
}
