/*
 * A button that holds image sources for normal, mouse-over, disabled, notes and custom looks, plus
 * three boolean flags. Each is a dependency property with a plain get/set wrapper. The class has
 * no logic that picks among the images or reacts to the flags. Whatever displays the button must
 * read these properties itself, so adding a look means adding a property here and using it
 * wherever they are read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFUtil.Controls
{
	public class ImageButton : Button
	{
		/// <summary>
		/// The three flag properties use empty metadata, so each starts as false and has no change
		/// callback.
		/// </summary>
		public static readonly DependencyProperty IsMouseOverImageProperty =
			DependencyProperty.RegisterAttached("IsMouseOverImage",
			                                     typeof (bool),
			                                     typeof (ImageButton), new FrameworkPropertyMetadata());

		/// <summary>
		/// HasNotes is a flag only; the image tied to it is stored separately in HasNotesImage.
		/// </summary>
		public static readonly DependencyProperty HasNotesProperty =
			DependencyProperty.RegisterAttached("HasNotes",
			                                     typeof (bool),
			                                     typeof (ImageButton), new FrameworkPropertyMetadata());

		/// <summary>
		/// Like the other flags, IsCustom has no default other than false and no validation.
		/// </summary>
		public static readonly DependencyProperty IsCustomProperty =
			DependencyProperty.RegisterAttached("IsCustom",
												 typeof (bool),
												 typeof (ImageButton), new FrameworkPropertyMetadata());

		/// <summary>
		/// The image properties use empty metadata, so each starts as null until set in code or
		/// markup.
		/// </summary>
		public static readonly DependencyProperty MouseOverImageProperty =
			DependencyProperty.RegisterAttached("MouseOverImage",
			                                     typeof (ImageSource),
			                                     typeof (ImageButton), new FrameworkPropertyMetadata());

		public static readonly DependencyProperty NormalImageProperty =
			DependencyProperty.RegisterAttached("NormalImage",
			                                     typeof (ImageSource),
			                                     typeof (ImageButton), new FrameworkPropertyMetadata());

		public static readonly DependencyProperty DisabledImageProperty =
			DependencyProperty.RegisterAttached("DisabledImage",
			                                     typeof (ImageSource),
			                                     typeof (ImageButton), new FrameworkPropertyMetadata());

		/// <summary>
		/// HasNotesImage and CustomImage follow the same pattern as the other images, with no link
		/// in this class to their flags.
		/// </summary>
		public static readonly DependencyProperty HasNotesImageProperty =
			DependencyProperty.RegisterAttached("HasNotesImage",
												 typeof(ImageSource),
												 typeof(ImageButton), new FrameworkPropertyMetadata());


		public static readonly DependencyProperty CustomImageProperty =
			DependencyProperty.RegisterAttached("CustomImage",
												 typeof (ImageSource),
												 typeof (ImageButton), new FrameworkPropertyMetadata());

		/// <summary>
		/// These wrappers only read and write the registered values, so bindings and styles that
		/// set the properties directly bypass nothing.
		/// </summary>
		public bool IsMouseOverImage
		{
			get { return (bool) GetValue(IsMouseOverImageProperty); }
			set { SetValue(IsMouseOverImageProperty, value); }
		}

		public bool HasNotes
		{
			get { return (bool)GetValue(HasNotesProperty); }
			set { SetValue(HasNotesProperty, value); }
		}
		
		public bool IsCustom
		{
			get { return (bool)GetValue(IsCustomProperty); }
			set { SetValue(IsCustomProperty, value); }
		}

		public ImageSource MouseOverImage
		{
			get { return (ImageSource) GetValue(MouseOverImageProperty); }
			set { SetValue(MouseOverImageProperty, value); }
		}

		public ImageSource NormalImage
		{
			get { return (ImageSource) GetValue(NormalImageProperty); }
			set { SetValue(NormalImageProperty, value); }
		}

		public ImageSource DisabledImage
		{
			get { return (ImageSource) GetValue(DisabledImageProperty); }
			set { SetValue(DisabledImageProperty, value); }
		}            
		
		public ImageSource HasNotesImage
		{
			get { return (ImageSource)GetValue(HasNotesImageProperty); }
			set { SetValue(HasNotesImageProperty, value); }
		}
		
		public ImageSource CustomImage
		{
			get { return (ImageSource)GetValue(CustomImageProperty); }
			set { SetValue(CustomImageProperty, value); }
		}
	}
}
