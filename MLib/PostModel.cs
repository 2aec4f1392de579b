/*
 * Posts and schedules are shown in PostTab's lists and changed in place, so they raise
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MLib
{
    public class NotifyModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns and raises PropertyChanged every time, even when the value is unchanged;
        /// CallerMemberName supplies the property name, so the Text setter raises "Text".
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class PostModel : NotifyModel
    {
        private int index;
        private string text = "";
        private string medias = "";
        private bool isEditing;
        private STATUS_TYPE status;

        /// <summary>
        /// Taken once when the object is built, from Timestamp.Next; as a plain auto-property,
        /// changing it raises no PropertyChanged.
        /// </summary>
        public long Timestamp { get; set; } = MLib.Timestamp.Next();
        public int Index { get => index; set => Set(ref index, value); }
        public string Text { get => text; set => Set(ref text, value); }
        /// <summary>
        /// Media file paths, one per line.
        /// </summary>
        public string Medias { get => medias; set => Set(ref medias, value); }
        public bool IsEditing { get => isEditing; set => Set(ref isEditing, value); }
        /// <summary>
        /// Starts as IDLE, the enum's first value.
        /// </summary>
        public STATUS_TYPE Status { get => status; set => Set(ref status, value); }
    }

    public class ScheduleModel : NotifyModel
    {
        private int index;
        /// <summary>
        /// Defaults to midnight of the day the object is created.
        /// </summary>
        private DateTime time = DateTime.Today;
        private bool isEditing;

        public long Timestamp { get; set; } = MLib.Timestamp.Next();
        public int Index { get => index; set => Set(ref index, value); }
        public DateTime Time { get => time; set => Set(ref time, value); }
        public bool IsEditing { get => isEditing; set => Set(ref isEditing, value); }
    }

    /// <summary>
    /// Unlike the two models above, this one raises no change notifications, so edits to its
    /// properties do not refresh bound views.
    /// </summary>
    public class CommentModel
    {
        public long Timestamp { get; set; } = MLib.Timestamp.Next();
        public int Index { get; set; }
        public string Text { get; set; } = "";
    }
}
