// Stand-in for Office's command bars (Microsoft.Office.Core): see README, stubs/Office.
// A host "clicks" a button with Execute(), which raises its Click event.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlButton
    }

    public enum MsoButtonStyle
    {
        msoButtonCaption
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        internal CommandBars(params string[] names)
        {
            foreach (var name in names)
            {
                bars.Add(new CommandBar(name));
            }
        }

        /// <summary>A bar by its name.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                // Only a name works here: a numeric index, which Office also takes, fails the
                // string cast.
                var bar = bars.Find(b => b.Name == (string)Index);
                if (bar == null)
                {
                    throw new ArgumentException("No command bar named " + Index + ".");
                }
                return bar;
            }
        }
    }

    public class CommandBar
    {
        internal CommandBar(string name)
        {
            Name = name;
            Controls = new CommandBarControls();
        }

        public string Name { get; private set; }

        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarControls
    {
        internal readonly List<CommandBarControl> Items = new List<CommandBarControl>();

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>A control by its caption or by its 1-based index.</summary>
        public CommandBarControl this[object Index]
        {
            get
            {
                if (Index is string)
                {
                    var control = Items.Find(c => c.Caption == (string)Index);
                    if (control == null)
                    {
                        throw new ArgumentException("No control with caption " + Index + ".");
                    }
                    return control;
                }
                return Items[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>Adds a button at the end of the bar.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // Office also adds popups, combo boxes and other types; this stub throws for those and
            // ignores Id, Parameter and Temporary.
            if (!(Type is MsoControlType) || (MsoControlType)Type != MsoControlType.msoControlButton)
            {
                throw new ArgumentException("Only msoControlButton is supported by the Office stand-in.", "Type");
            }
            var button = new CommandBarButton(this);
            Items.Add(button);
            return button;
        }
    }

    public class CommandBarControl
    {
        private readonly CommandBarControls parent;

        internal CommandBarControl(CommandBarControls parent)
        {
            this.parent = parent;
        }

        public string Caption { get; set; }

        /// <summary>
        /// Starts false here, though a control Office adds is visible.
        /// </summary>
        public bool Visible { get; set; }

        public void Delete(object Temporary)
        {
            parent.Items.Remove(this);
        }

        /// <summary>
        /// Empty here, while Office runs the control's action.
        /// </summary>
        public virtual void Execute()
        {
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        internal CommandBarButton(CommandBarControls parent) : base(parent)
        {
        }

        public MsoButtonStyle Style { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public override void Execute()
        {
            bool cancel = false;
            var click = Click;
            if (click != null)
            {
                click(this, ref cancel);
            }
        }
    }
}
