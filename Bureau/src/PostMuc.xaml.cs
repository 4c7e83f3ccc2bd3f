/*
 * Edits the list of posts. The base class receives the title and a PostListSuc built on a new
 * PLPost, and the getters hand it the XAML controls it drives. CheckDuplicates compares each new
 * or modified row against the server's posts, minus those being edited or deleted here, plus every
 * row in the edited list. It adds an ErrorDescription for each name that matches another row.
 */
using BureauServer;
using BureauServer.BusinessObjects;
using Util.DataClasses;
using Util.DataTypeExtension;
using BureauServer.Selections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.Command;
using WPFUtil.WindowSupport;
using Util.Diagnostics;
using WPFUtil.Events;
using WPFUtil.QuerySaveResult;
using WPFUtil.Message;
using WPFUtil.Controls;
using WPFUtil.MucSupport;

namespace Bureau
  {
  /// <summary>
  /// Interaction logic for PostMuc.xaml
  /// </summary>
  public partial class PostMuc : EditListMucBase
    {
    private PLPost plPost
      {
      get { return (PLPost)pLBase; }
      }

    private PostListSuc listSuc
      {
      get { return (PostListSuc)sucList; }
      }
    #region Virtual property implementations
    
    /// <summary>
    /// The question reads plPost.Selected, so a post must be selected when it is asked.
    /// </summary>
    protected override string DeleteQuestion
      {
      get { return "Vill du ta bort '" + plPost.Selected.PostName + "' från befattningsregistret?"; }
      }

    #endregion Virtual property implementations

    /// <summary>
    /// For non RowValidator StringElement validation its possible to override HandleCustomValidation to produce a report unique to PL/Control combination 
    /// </summary>

    #region Export to E-conomic

    protected override string ExportListTitle
      {
      get { return "Befattningar"; }
      }

    #endregion Export to E-conomic

    #region XasmlPropertyImplementations

    protected override ContentControl GetListSucXamlObject()
      {
      return listContentControl;
      }

    protected override Grid GetGridSucXamlObject()
      {
      return contentControlGrid;
      }

    protected override Button GetSaveButtonXamlObject()
      {
      return saveButton;
      }

    protected override ComboBox GetActiveComboBoxXamlObject()
      {
      return activeComboBox;
      }

    protected override Label GetHeadLineXamlObject()
      {
      return headline;
      }

    protected override Button GetQuitBtnXamlObject()
      {
      return quitBTN;
      }

    protected override Button GetCancelButtonXamlObject()
      {
      return cancelButton;
      }
    #endregion XasmlPropertyImplementations

    public PostMuc()
      : base("Befattningar", new PostListSuc(new PLPost()))
      {
      }

    protected override void Initialize()
      {
      InitializeComponent();
      }

    private void PostMuc_Loaded(object sender, RoutedEventArgs e)
      {
      try
        {
        if (!App.IsRunning)
          return;

        EditList_Loaded(sender, e);
        }
      catch (Exception ex)
        {
        Debug.ExceptionAlert(ex);
        throw ex;
        }
      }

    protected override void CheckDuplicates()
      {
      #region Test for duplicates: Not New not Modified against New and Modified

      // Rows that are present in the edited list or in the delete list are left out, so a row's
      // old server copy does not clash with its edited version, and names that are being deleted
      // do not count.
      List<Post> purgedList = plPost.ServerBLL.Posts.GetBOList(true).  //Alla aktiva
        Where(r => (plPost.BusinessObjectList as ObservableCollectionOfPosts).Where(bo => bo.GetUniqueId() == r.GetUniqueId()).FirstOrDefault() == null && //men ej som förändras i MUCen
                   (plPost.DeleteList as ListOfPosts).Where(dobj => dobj.GetUniqueId() == r.GetUniqueId()).FirstOrDefault() == null).ToList(); //och ej som ska tas bort

      purgedList.AddRange((plPost.BusinessObjectList as ObservableCollectionOfPosts));//Lägg till alla som kan förändras i MUCen

      // The counter is increased before any row is skipped, so it stays the 1-based position in
      // the whole list; for example, the third row is reported as row 3 even if the first two were
      // skipped.
      int rowNumber = 0;
      foreach (Post post in plPost.BusinessObjectList)
        {
        rowNumber++;
        if (post.IsEmptyNewItem)
          continue;
        if (!post.IsNew && !post.IsBusinessObjectModified)
          continue;

        // A match needs a different unique id or, for two new rows, distinct objects, so a row is
        // never matched with itself. For example, two new rows both named with the same text flag
        // each other.
        Post duplicate = purgedList.Where(r => !r.IsEmptyNewItem &&
                                                ((r.GetUniqueId() != post.GetUniqueId() || (post.IsNew && r.IsNew && !Object.ReferenceEquals(post, r))) &&
                                                  r.PostName.StrEq(post.PostName))).FirstOrDefault();
        if (duplicate != null)
          {
          string addMsg = string.Empty;
          // The extra hint is added when the clashing post is inactive. The tip about the 'All'
          // selection is added only when the active combo box is at index 1.
          if (!duplicate.Active)
            {
            addMsg = "\n\nTänk på att namnet måste vara unikt i förhållande till de som markerats som inaktiva.";
            if (activeComboBox.SelectedIndex == 1)
              addMsg += "\nDu kan se alla befattningar, inklusive de som är inaktiva genom att välja urvalet 'Alla'.";
            }
          // The error is keyed by the row number as a string.
          ErrorDescriptions.Add(new ErrorDescription(rowNumber.ToString(), ErrorDescription.ErrorSeverity.Error,
            string.Format("Rad {0}: '{1}' förekommer flera gånger i befattningsregistret.{2}", rowNumber, post.PostName, addMsg)));
          }
        }
      #endregion Test for duplicates
      }
    }
  }
