/*
 * Provides an editable grid of posts with a name column and an active checkbox, built on
 * EditListSucBase and backed by a PLPost. It hands its XAML label, surrounding grid and data grid
 * to the base and defines the columns in Initialize. When the empty new item row is edited, that
 * row becomes an active post and PLPost appends a new empty row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Bureau.UserControls;
using Alsavan.ManagedDBLock;
using WPFUtil.DataGrid;
using WPFUtil.MucSupport;
using DatabaseDef=BureauServer.Database.DatabaseDefinition;
using BureauServer.BusinessObjects;
using Util.Diagnostics;

namespace Bureau
{
   public partial class PostListSuc : EditListSucBase
   {
      public PLPost plPost
      {
         get
         {
            return this.PLEditListBase as PLPost;
         }
      }

      protected override Label GetNoOfLabelXamlObject()
      {
         return noOfPostsLabel;
      }

      protected override Grid GetSurroundingGridXamlObject()
      {
         return surroundingGrid;
      }

      protected override DataGrid GetDataGridXamlObject()
      {
         return postDataGrid;
      }

      #region Constructors
      /// <summary>
      /// The base constructor calls Initialize, which fills FldList and runs InitializeComponent,
      /// before this body runs.
      /// </summary>
      public PostListSuc(PLPost plPost) : base(LockType.Post, plPost)
      {
         try
         {
            this.PLEditListBase = plPost;
         }
         catch (Exception exp)
         {
            Debug.ExceptionAlert(exp);
            throw exp;
         }
      }
      #endregion

      #region Overrides
      protected override void Initialize()
      {
         // The table definition supplies the maximum input length for the name column.
         DatabaseDef.DbTableDefinition tableDef = DatabaseDef.GetDbTableDefinition(DatabaseDef.TableId.Posts);


         FldList = new List<ListFieldEntry>()
         {
            new ListFieldEntry()
            {
               Hdr = "Befattning", Fld = "PostName", Width=new DataGridLength(220),
               MaxLength=tableDef.GetTextBoxMaxInputLength("PostName"),
               LoadedEventHandler = DataGridTextBox_Loaded
            },
            new ListFieldEntry()
            {
               Hdr = "Aktiv", Fld = "Active", ColumnControl=WPFUtil.DataGrid.ColumnControl.DataGridCheckBox, 
               LoadedEventHandler = DataGridCheckBox_Loaded
            }
         };

         // Must run here rather than in the constructor body, because the base constructor uses
         // surroundingGrid and postDataGrid right after Initialize returns.
         InitializeComponent();
      }

      private void PostListSuc_Loaded(object sender, RoutedEventArgs e)
      {
         try
         {
            // Skips grid setup when the application is not running or while help id files are
            // being generated.
            if (App.IsRunning == false || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
            {
               return;
            }
            EditListSucBase_Loaded(sender, e);
         }
         catch (Exception exp)
         {
            Debug.ExceptionAlert(exp);
            throw exp;
         }
      }



      public override ExtDataGrid ListDataGrid
      {
         get { return postDataGrid; }
      }

      public override void PLChange(object sender, RoutedEventArgs e)
      {
         base.PLChange(sender, e);
         Post post = ListDataGrid.SelectedItem as Post;
         // Editing the placeholder row turns it into a real post, active by default, and asks
         // PLPost for a new placeholder after it.
         if(post!=null && post.IsEmptyNewItem)
         {
            post.Active = true;
            post.IsEmptyNewItem = false;
            plPost.AddEmptyNewItem();
         }
      }
      #endregion
   }
}
