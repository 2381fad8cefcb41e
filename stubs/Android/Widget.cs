// Stand-in for Android.Widget (Mono.Android): the native Switch (setting Checked raises
// CheckedChange when it changes, as a tap does) and the EditText of entries and editors.
using System;
using Android.Content;

namespace Android.Widget
{
    public class EditText : Views.View
    {
        public EditText(Context context) : base(context) { }
    }

    public class Switch : Views.View
    {
        private bool _checked;

        public Switch(Context context) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public string TextOn { get; set; }
        public string TextOff { get; set; }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }
}
