using System;
using System.Windows;
using System.Windows.Input;
using BureauServer.BusinessObjects;

namespace Bureau.UserControls
{
    /// <summary>
    /// The host contract for a notes control: the control asks the host about list and tab state
    /// and the selected customer. It hands note creation, deletion, cell clicks and refresh back to
    /// the host.
    /// </summary>
    public interface INoteUserControlContainer
    {
        bool IsToDoList();
        bool IsNotInTabOrTabIsSelected();
        void DeleteNote();
        void NewNote(object sender, RoutedEventArgs e, bool isNewCorrNote);
        Guid? GetSelectedCustomerId();
        Customer GetSelectedCustomer();
        void Cell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e);
        void RefreshAll();
    }
}
