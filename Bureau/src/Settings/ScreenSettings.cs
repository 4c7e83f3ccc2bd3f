/*
 * Remembers how a window should be placed at startup and its last bounds, storing the bounds as
 * semicolon-separated text and converting that text to and from a WPF Rect.
 */
using System;
using System.Windows;
using Util.DataTypeExtension;
using Util.Diagnostics;

namespace Bureau.Settings
{
    public sealed class ScreenSettings : System.Configuration.ApplicationSettingsBase
    {
        // A holder for whether any setting has changed; to allow the Save() method to only actually save when needed.
        public static bool IsDirty { get; private set; }

		[System.Diagnostics.Conditional("DEBUG")]
		public static void SetDirty(bool dirty)
		{
			IsDirty = dirty;
		}

        /// <summary>
        /// Saved by member name and parsed back in StartPos, so renaming or removing a member turns
        /// saved values into Default.
        /// </summary>
        public enum StartPosEnum
        {
            Default,
            Size1280,
            Size1024,
            Size800,
            WindowsDefault,
            Maximized,
            LastPos
        };

        public override void Save()
        {
	        base.Save();
        }

        [System.Configuration.UserScopedSetting()]
        public StartPosEnum StartPos
        {
            get
            {
                StartPosEnum pos = StartPosEnum.Default;
                try
                {
                    // A null value or an unparsable name leaves Default.
                    if (this["StartPos"] != null)
                    {
                        pos = (StartPosEnum)Enum.Parse(typeof(StartPosEnum), this["StartPos"].ToString());
                    }
                }
                catch
                {
                }

                return pos;                 
            }
            set
            {
                this["StartPos"] = value;
            }
        }

        [System.Configuration.UserScopedSetting()]
        public string WindowPos
        {
            get
            {
                return (string)this["WindowPos"];
            }
            set
            {
                this["WindowPos"] = value;
            }
        }

        public Rect RestoreBounds
        {
            get
            {
                string s = WindowPos;
                if (!s.IsEmpty())
                {
                    string[] values = s.Split(';');
                    double l;
                    double t;
                    double r;
                    double b;
                    // Expects left;top;right;bottom and accepts the bounds only when all four
                    // parse and the height exceeds 100. For example, "10;20;810;620" gives a Rect
                    // at (10,20) sized 800x600, while "0;0;500;80" falls back to the work area.
                    if (double.TryParse(values[0], out l) &&
                        double.TryParse(values[1], out t) &&
                        double.TryParse(values[2], out r) &&
                        double.TryParse(values[3], out b) &&
                        b - t > 100)
                    {
                        return new Rect(l, t, r - l, b - t);
                    }
                }

                // Fallback when nothing is stored or the text fails the checks above.
                return SystemParameters.WorkArea;
            }

            set
            {
                Rect r = value;
                // Stores right and bottom rather than width and height, and the getter subtracts
                // to recover the size; formatting and parsing both use the current culture.
                string storeBounds = string.Format("{0};{1};{2};{3}", r.Left, r.Top, r.Right, r.Bottom);
                WindowPos = storeBounds;
            }

        }
    }
}
