using System;
using System.IO;
using log4net.Util;

namespace Torritix.Obviria.Logger.Log4NetLib.Appender
{
    /// <summary>
    /// A file appender that moves the file to numbered backups (name.1 newest ... name.N oldest) when it reaches
    /// <see cref="MaxFileSize"/> (Size) or when the day changes (Date), keeping <see cref="MaxSizeRollBackups"/> backups.
    /// </summary>
    public class RollingFileAppender : FileAppender
    {
        private DateTime _Day = DateTime.Today;

        public RollingMode RollingStyle { get; set; } = RollingMode.Size;

        public int MaxSizeRollBackups { get; set; }

        public long MaxFileSize { get; set; } = 10 * 1024 * 1024;

        /// <summary>
        /// Numbers backups before the extension (log.1.txt) instead of after it (log.txt.1).
        /// </summary>
        public bool PreserveLogFileNameExtension { get; set; }

        protected override void SetQWForFiles(TextWriter writer)
        {
            QuietWriter = new CountingQuietTextWriter(writer, ErrorHandler);
        }

        protected override void OpenFile(string fileName, bool append)
        {
            base.OpenFile(fileName, append);
            if (append && QuietWriter is CountingQuietTextWriter writer && System.IO.File.Exists(fileName))
            {
                writer.Count = new FileInfo(fileName).Length;
            }
        }

        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            RollIfDue();
            base.Append(loggingEvent);
        }

        protected override void Append(log4net.Core.LoggingEvent[] loggingEvents)
        {
            RollIfDue();
            base.Append(loggingEvents);
        }

        private void RollIfDue()
        {
            if (File == null || !(QuietWriter is CountingQuietTextWriter writer))
            {
                return;
            }
            var due = RollingStyle == RollingMode.Date ? DateTime.Today != _Day : writer.Count >= MaxFileSize;
            if (!due)
            {
                return;
            }
            _Day = DateTime.Today;
            CloseFile();
            try
            {
                DeleteFile(BackupName(MaxSizeRollBackups));
                for (var index = MaxSizeRollBackups - 1; index >= 1; index--)
                {
                    MoveFile(BackupName(index), BackupName(index + 1));
                }
                if (MaxSizeRollBackups > 0)
                {
                    MoveFile(File, BackupName(1));
                }
                else
                {
                    DeleteFile(File);
                }
            }
            catch (IOException ex)
            {
                ErrorHandler.Error($"Failed to roll over [{File}]", ex);
            }
            SafeOpenFile(File, false);
        }

        private string BackupName(int index)
        {
            if (!PreserveLogFileNameExtension)
            {
                return $"{File}.{index}";
            }
            return Path.Combine(Path.GetDirectoryName(File), $"{Path.GetFileNameWithoutExtension(File)}.{index}{Path.GetExtension(File)}");
        }

        private static void MoveFile(string from, string to)
        {
            if (System.IO.File.Exists(from))
            {
                DeleteFile(to);
                System.IO.File.Move(from, to);
            }
        }

        private static void DeleteFile(string path)
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }

        public enum RollingMode
        {
            Size = 0,
            Date = 1
        }
    }
}
