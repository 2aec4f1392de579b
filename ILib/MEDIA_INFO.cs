using System;
using System.Diagnostics;
using System.IO;

namespace ILib
{
    /// <summary>
    /// A photo has only ImagePath; a video has VideoPath and a thumbnail in ImagePath.
    /// </summary>
    public class MEDIA_INFO
    {
        public string ImagePath;
        public string VideoPath;

        /// <summary>
        /// For a video (.mp4, .mov) the thumbnail is a JPEG of its first frame, made in the temp
        /// folder by the ffmpeg program, found beside the exe or on PATH. When ffmpeg fails the
        /// thumbnail file is missing and the upload fails.
        /// </summary>
        public static MEDIA_INFO FromFile(string path)
        {
            var extension = Path.GetExtension(path).ToLower();
            if (extension != ".mp4" && extension != ".mov")
                return new MEDIA_INFO { ImagePath = path };

            var thumbnail = Path.Combine(Path.GetTempPath(), $"{Path.GetFileNameWithoutExtension(path)}_{Guid.NewGuid():N}.jpg");
            var ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe");
            try
            {
                using (var process = Process.Start(new ProcessStartInfo
                {
                    FileName = File.Exists(ffmpeg) ? ffmpeg : "ffmpeg",
                    Arguments = $"-y -loglevel error -i \"{path}\" -frames:v 1 \"{thumbnail}\"",
                    UseShellExecute = false,
                    CreateNoWindow = true
                }))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception) { }
            return new MEDIA_INFO { ImagePath = thumbnail, VideoPath = path };
        }
    }

    /// <summary>
    /// The ways a sign-in challenge offers to send its code.
    /// </summary>
    public class InstaChallengeStepData
    {
        public string Email;
        public string PhoneNumber;
        public bool SubmitPhoneRequired;
    }
}
