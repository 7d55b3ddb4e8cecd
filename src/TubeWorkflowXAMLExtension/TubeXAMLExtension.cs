/*
 * Supplies WPF attached properties and two buttons that keep one image per state.
 * TubeXAMLExtension registers attached properties that styles or templates can read from an
 * element. The two button classes store unchecked, checked and pressed images as dependency
 * properties, and Button3Image adds a disabled image. Their getters fill an empty slot from the
 * next one in a chain and write the result back: pressed from checked, checked from unchecked, and
 * unchecked from an ImageSource Content. The change callbacks read those getters, so setting one
 * image usually fills the empty slots. Button3Image also watches Content: when it is an Image
 * without a Source yet, it waits for that Image's Initialized event and then copies the Source
 * into empty slots.
 */
namespace TubeWorkflowXAMLExtension
{
    using System;
    using System.Windows;
    using System.Windows.Media;


    public class TubeXAMLExtension
    {
        /// <summary>
        /// AffectsRender makes a change invalidate rendering. BindsTwoWayByDefault makes bindings
        /// two-way unless the binding says otherwise. The default is null.
        /// </summary>
        public static DependencyProperty ImgSourceProperty = DependencyProperty.RegisterAttached("ImgSource", typeof(ImageSource),
            typeof(TubeXAMLExtension), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Accepts any DependencyObject, while the accessors below take a UIElement.
        /// </summary>
        public static ImageSource GetImgSource(DependencyObject target)
        {
            return (ImageSource)target.GetValue(ImgSourceProperty);
        }

        public static void SetImgSource(DependencyObject target, ImageSource value)
        {
            target.SetValue(ImgSourceProperty, value);
        }

        /// <summary>
        /// No metadata is given, so the default is null and a change carries no render or layout
        /// flag.
        /// </summary>
        public static readonly DependencyProperty BorderBrushMouseOverProperty = DependencyProperty.RegisterAttached("BorderBrushMouseOver", typeof(Brush), typeof(TubeXAMLExtension));

        public static void SetBorderBrushMouseOver(UIElement element, Brush value)
        {
            element.SetValue(BorderBrushMouseOverProperty, value);
        }
        public static Brush GetBorderBrushMouseOver(UIElement element)
        {
            return (Brush)element.GetValue(BorderBrushMouseOverProperty);
        }

        public static readonly DependencyProperty BackgroundCopyProperty = DependencyProperty.RegisterAttached("BackgroundCopy", typeof(Brush), typeof(TubeXAMLExtension));

        public static void SetBackgroundCopy(UIElement element, Brush value)
        {
            element.SetValue(BackgroundCopyProperty, value);
        }
        public static Brush GetBackgroundCopy(UIElement element)
        {
            return (Brush)element.GetValue(BackgroundCopyProperty);
        }

        /// <summary>
        /// The default has to be the double literal 0.0. PropertyMetadata(0) would box an int, and
        /// registration would throw because the default must match the property type.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessMouseOverProperty = DependencyProperty.RegisterAttached("BorderThicknessMouseOver", typeof(double), typeof(TubeXAMLExtension), new PropertyMetadata(0.0));

        public static void SetBorderThicknessMouseOver(UIElement element, double value)
        {
            element.SetValue(BorderThicknessMouseOverProperty, value);
        }

        public static double GetBorderThicknessMouseOver(UIElement element)
        {
            return (double)element.GetValue(BorderThicknessMouseOverProperty);
        }
    }

    public class ValueExtension : System.Windows.Markup.MarkupExtension
    {
        public ValueExtension()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue2(System.IServiceProvider serviceProvider)
        {
            return Visibility.Hidden;
        }


    }


    /// <summary>
    /// The class only stores the images; nothing in it switches which image is shown.
    /// </summary>
    public class ToggleButton3Image : System.Windows.Controls.Primitives.ToggleButton
    {
        #region setters and getters. Resources
        public static readonly DependencyProperty UncheckedImageProperty = DependencyProperty.Register("UncheckedImage", typeof(ImageSource), typeof(ToggleButton3Image),
            new FrameworkPropertyMetadata((ImageSource)null, new PropertyChangedCallback(PropertyChangedCallback_UncheckedImageProperty)));

        public ImageSource UncheckedImage
        {
            get 
            {
                ImageSource result = (ImageSource)this.GetValue(UncheckedImageProperty);

                // When the slot is unset and Content is an ImageSource, the content doubles as the
                // unchecked image and is stored, so the other getters see it too. An Image element
                // as Content is not an ImageSource and is not picked up.
                if (result is null)
                    if (this.Content is ImageSource) // button content is image
                    {
                        result = this.Content as ImageSource;
                        this.SetValue(UncheckedImageProperty, result);
                    }

                return result;
            }
            set
            {
                SetValue(UncheckedImageProperty, value);
            }
        }

        /// <summary>
        /// Example: setting UncheckedImage to A. Reading CheckedImage finds it empty, falls back to
        /// A and stores it. That runs the CheckedImage callback, which reads PressedImage and
        /// stores A there too. Both checks below then see A. So the assignments run only when the
        /// whole chain still yields null.
        /// </summary>
        static private void PropertyChangedCallback_UncheckedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as ToggleButton3Image;
            if (button.CheckedImage is null)
                button.CheckedImage = (e.NewValue as ImageSource);
            if (button.PressedImage is null)
                button.PressedImage = (e.NewValue as ImageSource);
        }

        public static readonly DependencyProperty CheckedImageProperty = DependencyProperty.Register("CheckedImage", typeof(ImageSource), typeof(ToggleButton3Image),
            new FrameworkPropertyMetadata((ImageSource)null, new PropertyChangedCallback(PropertyChangedCallback_CheckedImageProperty)));

        public ImageSource CheckedImage
        {
            get 
            {
                ImageSource result = (ImageSource)this.GetValue(CheckedImageProperty);
                // The fallback is stored, so once filled, CheckedImage does not follow later
                // UncheckedImage changes unless it is cleared to null.
                if(result is null)
                {
                    result = this.UncheckedImage;
                    SetValue(CheckedImageProperty, result);
                }

                return result; 
            }
            set
            {
                SetValue(CheckedImageProperty, value);
            }
        }

        /// <summary>
        /// Example: setting CheckedImage to C with no other images. UncheckedImage reads null and
        /// becomes C. Its callback then fills PressedImage from the chain, so the PressedImage
        /// check below already sees C.
        /// </summary>
        static private void PropertyChangedCallback_CheckedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as ToggleButton3Image;
            if(button.UncheckedImage is null)
                button.UncheckedImage = (e.NewValue as ImageSource);
            if (button.PressedImage is null)
                button.PressedImage = (e.NewValue as ImageSource);
        }


        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(ToggleButton3Image),
            new FrameworkPropertyMetadata((ImageSource)null, new PropertyChangedCallback(PropertyChangedCallback_PressedImageProperty)));

        public ImageSource PressedImage
        {
            get 
            {
                ImageSource result = (ImageSource)this.GetValue(PressedImageProperty);
                // This is the end of the chain: pressed falls back to checked, which falls back to
                // unchecked, which falls back to an ImageSource Content.
                if (result is null)
                {
                    result = this.CheckedImage;
                    SetValue(PressedImageProperty, result);
                }

                return result; 
            }
            set
            {
                SetValue(PressedImageProperty, value);
            }
        }

        /// <summary>
        /// Example: setting PressedImage to P with no other images and no ImageSource Content.
        /// UncheckedImage reads null and becomes P, and its callback fills CheckedImage with P. The
        /// PressedImage check sees the new value, so it only matters when the image was cleared.
        /// </summary>
        static private void PropertyChangedCallback_PressedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as ToggleButton3Image;
            if (button.UncheckedImage is null)
                button.UncheckedImage = (e.NewValue as ImageSource);
            if (button.PressedImage is null)
                button.PressedImage = (e.NewValue as ImageSource);
        }
        #endregion


        public ToggleButton3Image()
        {
        }
    }



    public class Button3Image : System.Windows.Controls.Button
    {
        #region setters and getters
        /// <summary>
        /// The override adds Content_Changed for Button3Image and its subclasses only.
        /// </summary>
        static Button3Image()
        {
            System.Windows.Controls.ContentControl.ContentProperty.OverrideMetadata(typeof(Button3Image), new FrameworkPropertyMetadata(new PropertyChangedCallback(Content_Changed)));
        }

        /// <summary>
        /// No default is given, so IsChecked reads false until set. Nothing in this class changes
        /// it or switches images by it.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked",
            typeof(Boolean), typeof(Button3Image), new FrameworkPropertyMetadata((System.Windows.PropertyChangedCallback)null));

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }

            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }


        public static readonly DependencyProperty UncheckedImageProperty = DependencyProperty.Register("UncheckedImage", typeof(ImageSource), typeof(Button3Image),
            new FrameworkPropertyMetadata((ImageSource)null, new PropertyChangedCallback(PropertyChangedCallback_UncheckedImageProperty)));

        public ImageSource UncheckedImage
        {
            get
            {
                ImageSource result = (ImageSource)this.GetValue(UncheckedImageProperty);

                // This uses the same Content fallback as ToggleButton3Image.
                if (result is null)
                    if (this.Content is ImageSource) // button content is image
                    {
                        result = this.Content as ImageSource;
                        this.SetValue(UncheckedImageProperty, result);
                    }

                return result;
            }
            set
            {
                SetValue(UncheckedImageProperty, value);
            }
        }

        /// <summary>
        /// Only PressedImage is probed here. Its getter falls back through CheckedImage, so a new
        /// unchecked image also fills an empty checked slot on the way.
        /// </summary>
        static private void PropertyChangedCallback_UncheckedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as Button3Image;
            if (button.PressedImage is null)
                button.PressedImage = (e.NewValue as ImageSource);
        }

        public static readonly DependencyProperty CheckedImageProperty = DependencyProperty.Register("CheckedImage", typeof(ImageSource), typeof(Button3Image),
            new FrameworkPropertyMetadata((ImageSource)null, new PropertyChangedCallback(PropertyChangedCallback_CheckedImageProperty)));


        public ImageSource CheckedImage
        {
            get
            {
                ImageSource result = (ImageSource)this.GetValue(CheckedImageProperty);
                if (result is null)
                {
                    result = this.UncheckedImage;
                    SetValue(CheckedImageProperty, result);
                }

                return result;
            }
            set
            {
                SetValue(CheckedImageProperty, value);
            }
        }

        static private void PropertyChangedCallback_CheckedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as Button3Image;
            if (button.PressedImage is null)
                button.PressedImage = (e.NewValue as ImageSource);
        }


        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(Button3Image),
            new FrameworkPropertyMetadata((ImageSource)null, new PropertyChangedCallback(PropertyChangedCallback_PressedImageProperty)));

        public ImageSource PressedImage
        {
            get
            {
                ImageSource result = (ImageSource)this.GetValue(PressedImageProperty);
                if (result is null)
                {
                    result = this.CheckedImage;
                    SetValue(PressedImageProperty, result);
                }

                return result;
            }
            set
            {
                SetValue(PressedImageProperty, value);
            }
        }

        /// <summary>
        /// Content is preferred over the new value when it is an ImageSource. The assignment runs
        /// only if PressedImage is still null after its getter has tried CheckedImage,
        /// UncheckedImage and Content.
        /// </summary>
        static private void PropertyChangedCallback_PressedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            var button = d as Button3Image;

            ImageSource img;
            if ((button.Content is ImageSource))
                img = (ImageSource)(button.Content);
            else
                img = e.NewValue as ImageSource;

            if (button.PressedImage is null)
                button.PressedImage = img;
        }


        /// <summary>
        /// This has no getter fallback, so DisabledImage stays null unless it is set directly, by
        /// Img_Initialized, or by its callback.
        /// </summary>
        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.Register("DisabledImage", typeof(ImageSource), typeof(Button3Image),
            new PropertyMetadata((ImageSource)null, new PropertyChangedCallback(PropertyChangedCallback_DisabledImageProperty)));

        public ImageSource DisabledImage
        {
            get
            {
                return (ImageSource)this.GetValue(DisabledImageProperty);
            }
            set
            {
                SetValue(DisabledImageProperty, value);
            }
        }

        /// <summary>
        /// DisabledImage is read after the change, so the assignment runs only when it was cleared
        /// to null. An ImageSource Content then takes its place. Example: Content is a BitmapImage
        /// B and DisabledImage is set to null, so the callback stores B.
        /// </summary>
        static private void PropertyChangedCallback_DisabledImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as Button3Image;

            ImageSource img;
            if ((button.Content is ImageSource))
                img = (ImageSource)(button.Content);
            else
                img = e.NewValue as ImageSource;

            if (button.DisabledImage is null)
                button.DisabledImage = img;
        }
        #endregion

        public Button3Image()
        {
        }

        static void Content_Changed_old(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as Button3Image;

            ImageSource img = null;
            System.Windows.Controls.Image ButtonContent = e.NewValue as System.Windows.Controls.Image;
            if (ButtonContent != null)
            {
                if (ButtonContent.Source != null)
                {
                    img = ButtonContent.Source;
                }
                else
                {
                    var UrlImage = (ButtonContent as System.Windows.Markup.IUriContext).BaseUri; // sometimes it is null
                    if (UrlImage != null) // uri sometime =null, then ButtonContent.Source should be used
                        img = new System.Windows.Media.Imaging.BitmapImage(UrlImage);
                }
            }

            button.UncheckedImage = img;

            if (button.CheckedImage is null)
                button.CheckedImage = img;

            if (button.PressedImage is null)
                button.PressedImage = img;

            if (button.DisabledImage is null)
                button.DisabledImage = img;

        }


        /// <summary>
        /// This only handles an Image whose Source is still null and whose BaseUri is set. The
        /// button is kept in the Image's Tag so that the static Initialized handler can find it.
        /// Other content, an Image that already has a Source, or a null BaseUri leaves the slots
        /// alone. Such an Image's Tag is overwritten, and a handler is added each time such content
        /// is assigned.
        /// </summary>
        static void Content_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as Button3Image;

            System.Windows.Controls.Image ButtonContent = e.NewValue as System.Windows.Controls.Image;
            if (ButtonContent != null)
            {
                if (ButtonContent.Source == null)
                {
                    var UrlImage = (ButtonContent as System.Windows.Markup.IUriContext).BaseUri; // sometimes it is null
                    if (UrlImage != null) // uri sometime =null, then ButtonContent.Source should be used
                    {
                        ButtonContent.Tag = button;
                        ButtonContent.Initialized += Img_Initialized;
                    }
                }
            }


        }

        /// <summary>
        /// Runs once the Image has finished initializing, when a Source set in XAML is available.
        /// Each slot is filled only if empty. Because the getters chain, the first assignment to
        /// UncheckedImage usually fills checked and pressed as well, so the later checks come out
        /// false. DisabledImage has no fallback and is filled directly.
        /// </summary>
        static private void Img_Initialized(object sender, EventArgs e)
        {
            var Image = sender as System.Windows.Controls.Image;
            var button = Image.Tag as Button3Image;

            if (button.UncheckedImage is null)
                button.UncheckedImage = Image.Source;

            if (button.CheckedImage is null)
                button.CheckedImage = Image.Source;

            if (button.PressedImage is null)
                button.PressedImage = Image.Source;

            if (button.DisabledImage is null)
                button.DisabledImage = Image.Source;
        }
    }
}
