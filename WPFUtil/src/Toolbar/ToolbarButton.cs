/*
 * Swaps a toolbar button's image between normal, mouse-over and disabled variants by rewriting the
 * suffix of the image source name. The constructor hooks mouse enter, mouse leave and enabled
 * changes to one static routine, which acts only when the button's Content is an Image. While the
 * button is disabled, the disabled variant is chosen whatever the event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media; 

namespace WPFUtil.Toolbar
{
  public class ToolbarButton : Button
  {
    private const string NormalSuffix = "_normal.png";
    private const string MouseOverSuffix = "_mouseover.png";
    private const string DisabledSuffix = "_disabled.png";

    #region Ctor

    public ToolbarButton()
    {
      MouseEnter += toolbarBtn_MouseEnter;
      MouseLeave += toolbarBtn_MouseLeave;
      IsEnabledChanged += toolbarBtn_IsEnabledChanged;
    }

    #endregion

    #region Event handlers

    static void toolbarBtn_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e)
    {
      ChangeImgSubString(sender, NormalSuffix, DisabledSuffix);
    }

    static void toolbarBtn_MouseEnter( object sender, MouseEventArgs e)
    {
      ChangeImgSubString(sender, MouseOverSuffix, DisabledSuffix);
    }

    static void toolbarBtn_MouseLeave( object sender, MouseEventArgs e)
    {
      ChangeImgSubString(sender, NormalSuffix, DisabledSuffix);
    }
    #endregion

    #region ChangeImgSubString

    /// <summary>
    /// Replaces everything from the last underscore of the current source with the suffix, so
    /// ".../save_normal.png" becomes ".../save_mouseover.png". A source with no underscore, or with
    /// one only at index 0, is left alone, and a name that comes out unchanged is not reloaded.
    /// </summary>
    static void ChangeImgSubString( object tbb, string suffix, string disabledSuffix )
    {
      if( tbb is ToolbarButton)
      {
        ToolbarButton tb = tbb as ToolbarButton;
        if ( tbb as ToolbarButton == null || !(tbb as ToolbarButton).IsEnabled || suffix.Length == 0)
        {
          suffix = disabledSuffix;
        }

        object c = tb.Content;
        if ( c is Image)
        {
          Image img = c as Image;
          string imgSource = img.Source.ToString();
          int sepIndex = imgSource.LastIndexOf('_');
          if(sepIndex > 0)
          {
            string newSourceName = imgSource.Substring(0, sepIndex) + suffix;
            if(!newSourceName.Equals(imgSource))
            {
              ImageSourceConverter c1 = new ImageSourceConverter();
              img.SetValue( Image.SourceProperty, c1.ConvertFromString(newSourceName));
            }
          }
        }
      }
    }

    #endregion
  }
}
