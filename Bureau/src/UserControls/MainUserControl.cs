/*
 * Records the element with keyboard focus when focus leaves this control, and, while subscribed to
 * PLBase.DataAffectedEvent, queues data-change notifications that arrive while a different control
 * type is current. Queued notifications are merged so each data type has one entry. Subclasses
 * drop handled entries by type through RemoveDataAffectedEvent, and override the empty SortList
 * and RefreshView hooks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using WPFUtil.Events;
using WPFUtil.MucSupport;

namespace Bureau.UserControls
{
    public class MainUserControl : MainUserControlBase
    {
        private object prevFocusBerforeInactive = null;

        public object PrevFocusBerforeInactive
        {
            get
            {
                return prevFocusBerforeInactive;
            }
            set
            {
                prevFocusBerforeInactive = value;
            }
        }


        public MainUserControl()
            : base()
        {
            this.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(MainUserControl_IsKeyboardFocusWithinChanged);
        }


        void MainUserControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue false means keyboard focus is no longer inside this control, so the focused
            // element is captured only on losing focus.
            if (!((bool)e.NewValue))
            {
                PrevFocusBerforeInactive = Keyboard.FocusedElement;
            }
        }

        public virtual void SortList()
        {

        }

        public virtual void RefreshView()
        {
        }

        protected List<DataAffectedEventArgs> pendingDataAffectedEvents;

        /// <summary>
        /// The same flag both subscribes and unsubscribes, so setup and teardown calls must be
        /// paired.
        /// </summary>
        public override void HandleCustomEventSetup(bool add)
        {
            if (add)
            {
                PLBase.DataAffectedEvent += Handle_DataAffectedEvent;
            }
            else
            {
                PLBase.DataAffectedEvent -= Handle_DataAffectedEvent;
            }
            base.HandleCustomEventSetup(add);
        }

        public override void HandleCustomEventSetupOnActivation(bool add)
        {
            base.HandleCustomEventSetupOnActivation(add);

        }


        protected virtual void Handle_DataAffectedEvent(object sender, DataAffectedEventArgs e)
        {
            // Events arriving while a control of this exact type is current are ignored, not
            // queued.
            if (App.CurrentMuc.GetType().Equals(this.GetType()))
            return;

            if (pendingDataAffectedEvents == null)
            {
                pendingDataAffectedEvents = new List<DataAffectedEventArgs>();
            }

            bool found = false;
            // Example: with (Customer, 5) pending, an event (Customer, 7) sets the id to null, and
            // an event (Customer, 5) leaves it as is; either way no second entry is added.
            foreach (DataAffectedEventArgs item in pendingDataAffectedEvents)
            {
                if ((item.AffectedDataType == e.AffectedDataType))
                {
                    if (!item.AffectedDataId.Equals(e.AffectedDataId))
                    {
                        item.AffectedDataId = null;
                    }
                    found = true;
                }
            }

            if (!found)
                pendingDataAffectedEvents.Add(e);
        }


        protected void RemoveDataAffectedEvent(Type dataType)
        {
            if (pendingDataAffectedEvents != null)
            {
                // Walking backwards keeps RemoveAt from shifting entries not yet visited.
                for (int q = pendingDataAffectedEvents.Count - 1; q >= 0; q--)
                {
                    if (pendingDataAffectedEvents[q].AffectedDataType == dataType)
                    {
                        pendingDataAffectedEvents.RemoveAt(q);
                    }
                }
            }
        }
    }

}
