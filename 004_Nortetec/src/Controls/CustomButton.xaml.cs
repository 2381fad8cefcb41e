/*
 * Builds a tappable button from a text label, an optional image and an optional vector icon drawn
 * with SkiaSharp, all placed inside a bordered grid. Almost every property setter stores its value
 * and raises a property change. Once the first build has run, OnPropertyChanged turns each of
 * these changes into a full rebuild through ArrangeControls, which clears the inner layout and
 * recreates the label, image and icon canvas from the stored fields. The first build is triggered
 * by OnPropertyChanging when a renderer is about to be attached. The paint handlers read the same
 * fields to draw the border, background and icon, and a tap runs a shrink-and-restore animation
 * before raising Clicked.
 */
using System;
using System.Threading.Tasks;
using Nortetec.Enums;
using Nortetec.Helper;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Nortetec.Controls
{
    public partial class CustomButton : ContentView
    {
        /// <summary>
        /// Raised after a tap on the label, image, icon canvas or the stack that holds them, and
        /// only while Enabled is true. When AnimationEnabled is true, it fires only after the press
        /// animation has finished.
        /// </summary>
        public event EventHandler<EventArgs> Clicked;

        /// <summary>
        /// Recreated on every rebuild. It stays null when the text is blank, and the Text and
        /// Enabled setters branch on that null.
        /// </summary>
        private CustomLabel _label;
        /// <summary>
        /// Recreated on every rebuild, and null when no image source is set.
        /// </summary>
        private Image _image;
        /// <summary>
        /// Icon canvas, recreated on every rebuild. It is null when ControlImageType is None, and
        /// RotateControl and the ControlImageType setter check for that.
        /// </summary>
        private SKCanvasView _control;
        private Color _borderColor = Config.Colors.ControlBorderColor;
        /// <summary>
        /// Alpha applied to the border colour when the border is painted. The colour's own alpha is
        /// replaced by this value.
        /// </summary>
        private byte _borderColorAlpha = Config.Colors.BorderAlpha;
        private Color _backColor = Config.Colors.EvenColor;
        /// <summary>
        /// _backColor1 and _backColor2 form an optional two-stop gradient. The gradient is used
        /// only while at least one of them is not transparent; otherwise the plain _backColor fill
        /// is drawn.
        /// </summary>
        private Color _backColor1 = Color.Transparent;
        private Color _backColor2 = Color.Transparent;
        private GradientOrientation _backColorGradientOrientation;
        private bool _borderVisible = true;
        private bool _isRound;
        private string _text;
        private Color _textColor = Config.Colors.ControlColor;
        private ImageSource _imageSource;
        /// <summary>
        /// -1 leaves the image at its own size. Only values above zero fix the centre column or row
        /// of the image grid.
        /// </summary>
        private double _imageWidth = -1;
        private double _imageHeight = -1;
        private ImageOrientation _imageOrientation;
        private TextAlignment _horizontalTextAlignment = TextAlignment.Center;
        private TextAlignment _verticalTextAlignment = TextAlignment.Center;
        /// <summary>
        /// Default text size is the platform's medium label size on tablets and the small size on
        /// every other idiom.
        /// </summary>
        private double _fontSize = Device.Idiom == TargetIdiom.Tablet ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label));
        private ControlOrientation _controlOrientation = ControlOrientation.Right;
        private ArrowOrientation _arrowOrientation;
        private ControlImageType _controlImageType;
        private Color _controlColor = Config.Colors.ControlColor;
        private byte _controlColorAlpha = 255;
        /// <summary>
        /// Icon canvas width in layout units. ArrangeControls derives the canvas height from it for
        /// each icon type.
        /// </summary>
        private double _controlWidth = 18;
        private double _controlRotation;
        private bool _enabled = true;
        private bool _animationEnabled = true;
        private float _cornerRadius = Device.RuntimePlatform == Device.iOS ? 0 : 0;
        /// <summary>
        /// A uniform thickness of 1 on every side. Each side becomes the absolute size of one outer
        /// row or column of the grid in ArrangeControls.
        /// </summary>
        private Thickness _borderWidth = Device.RuntimePlatform == Device.iOS ? 1 : 1;
        /// <summary>
        /// The base icon stroke width is the surface width divided by this value. For example, a
        /// 36-pixel-wide surface gives a stroke of 4, which some icon types then scale.
        /// </summary>
        private float _strokeWidthDivisor = 9F;
        private ContentAlignment _contentAlignment;
        /// <summary>
        /// Stays false until ArrangeControls first runs. While it is false, property changes only
        /// store values and never rebuild.
        /// </summary>
        private bool _controlsArranged;

        public CustomButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While a label exists, only its text is updated and nothing is rebuilt, so switching from
        /// non-blank to blank text keeps the label showing empty text. Without a label, the change
        /// triggers a rebuild, which creates a label if the new text is not blank.
        /// </summary>
        public String Text
        {
            get => _text;
            set
            {
                _text = value;
                if (_label != null)
                {
                    _label.Text = value;
                }
                else
                {
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        public Color BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                OnPropertyChanged(nameof(BorderColor));
            }
        }

        public byte BorderColorAlpha
        {
            get => _borderColorAlpha;
            set
            {
                _borderColorAlpha = value;
                OnPropertyChanged(nameof(BorderColorAlpha));
            }
        }

        public Color BackColor
        {
            get => _backColor;
            set
            {
                _backColor = value;
                OnPropertyChanged(nameof(BackColor));
            }
        }

        public Color BackColor1
        {
            get => _backColor1;
            set
            {
                _backColor1 = value;
                OnPropertyChanged(nameof(BackColor1));
            }
        }

        public Color BackColor2
        {
            get => _backColor2;
            set
            {
                _backColor2 = value;
                OnPropertyChanged(nameof(BackColor2));
            }
        }

        public GradientOrientation BackColorGradientOrientation
        {
            get => _backColorGradientOrientation;
            set
            {
                _backColorGradientOrientation = value;
                OnPropertyChanged(nameof(BackColorGradientOrientation));
            }
        }

        public bool BorderVisible
        {
            get => _borderVisible;
            set
            {
                _borderVisible = value;
                OnPropertyChanged(nameof(BorderVisible));
            }
        }

        public bool IsRound
        {
            get => _isRound;
            set
            {
                _isRound = value;
                OnPropertyChanged(nameof(IsRound));
            }
        }

        public ImageSource ImageSource
        {
            get => _imageSource;

            set
            {
                // On UWP the incoming value must be a FileImageSource, because its File name is
                // read through a cast. Any other source type fails at that cast.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    // UWP loads bundled images from the Assets folder, so the stored source carries
                    // the prefix and the image is built from it as it is.
                    _imageSource = ImageSource.FromFile("Assets/" + ((FileImageSource)value).File);
                }
                else
                {
                    _imageSource = value;
                }

                OnPropertyChanged(nameof(ImageSource));
            }
        }

        public ImageOrientation ImageOrientation
        {
            get => _imageOrientation;
            set
            {
                _imageOrientation = value;
                OnPropertyChanged(nameof(ImageOrientation));
            }
        }

        public double ImageWidth
        {
            get => _imageWidth;
            set
            {
                _imageWidth = value;
                OnPropertyChanged(nameof(ImageWidth));
            }
        }

        public double ImageHeight
        {
            get => _imageHeight;
            set
            {
                _imageHeight = value;
                OnPropertyChanged(nameof(ImageHeight));
            }
        }

        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get => _horizontalTextAlignment;
            set
            {
                _horizontalTextAlignment = value;
                OnPropertyChanged(nameof(HorizontalTextAlignment));
            }
        }

        public TextAlignment VerticalTextAlignment
        {
            get => _verticalTextAlignment;
            set
            {
                _verticalTextAlignment = value;
                OnPropertyChanged(nameof(VerticalTextAlignment));
            }
        }

        /// <summary>
        /// The converter lets XAML give named sizes such as Small or Medium as well as plain
        /// numbers.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => _fontSize;

            set
            {
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        public ControlImageType ControlImageType
        {
            get => _controlImageType;

            set
            {
                _controlImageType = value;
                // An existing icon canvas is only repainted. Without one (the type was None at
                // the last rebuild), the layout is rebuilt so that the canvas is created.
                _control?.InvalidateSurface();
                if (_control == null)
                {
                    OnPropertyChanged(nameof(ControlImageType));
                }
            }
        }

        public ArrowOrientation ArrowOrientation
        {
            get => _arrowOrientation;

            set
            {
                _arrowOrientation = value;
                OnPropertyChanged(nameof(ArrowOrientation));
            }
        }

        public Color ControlColor
        {
            get => _controlColor;
            set
            {
                _controlColor = value;
                OnPropertyChanged(nameof(ControlColor));
            }
        }

        public byte ControlColorAlpha
        {
            get => _controlColorAlpha;
            set
            {
                _controlColorAlpha = value;
                OnPropertyChanged(nameof(ControlColorAlpha));
            }
        }

        public double ControlWidth
        {
            get => _controlWidth;

            set
            {
                _controlWidth = value;
                OnPropertyChanged(nameof(ControlWidth));
            }
        }

        /// <summary>
        /// Raises no property change, so nothing is rebuilt. Only the existing label's colour is
        /// switched, to plain gray when disabled, whereas a later rebuild colours it with
        /// TextDisabledColor. OnTapped reads the field, so taps are ignored while it is false.
        /// </summary>
        public bool Enabled
        {
            get => _enabled;

            set
            {
                _enabled = value;
                if (_label != null)
                {
                    _label.TextColor = _enabled ? _textColor : Color.Gray;
                }
            }
        }

        /// <summary>
        /// Free storage for callers. Nothing in this class reads it, and setting it causes no
        /// rebuild.
        /// </summary>
        public string Tag { get; set; }

        public Thickness BorderWidth
        {
            get => _borderWidth;

            set
            {
                _borderWidth = value;
                OnPropertyChanged(nameof(BorderWidth));
            }
        }

        public ControlOrientation ControlOrientation
        {
            get => _controlOrientation;

            set
            {
                _controlOrientation = value;
                OnPropertyChanged(nameof(ControlOrientation));
            }
        }

        /// <summary>
        /// Read only when a tap arrives, so it raises no property change and causes no rebuild.
        /// </summary>
        public bool AnimationEnabled
        {
            get => _animationEnabled;

            set => _animationEnabled = value;
        }

        /// <summary>
        /// Applied to the icon canvas when it is created. RotateControl animates the canvas without
        /// updating this value, so the next rebuild resets the icon to this rotation.
        /// </summary>
        public double ControlRotation
        {
            get => _controlRotation;

            set
            {
                _controlRotation = value;
                OnPropertyChanged(nameof(ControlRotation));
            }
        }

        /// <summary>
        /// Corner radius for the rectangular border and background. It is not used when IsRound is
        /// set, because a circle is drawn instead.
        /// </summary>
        public float CornerRadius
        {
            get => _cornerRadius;

            set
            {
                _cornerRadius = value;
                OnPropertyChanged(nameof(CornerRadius));
            }
        }

        public ContentAlignment ContentAlignment
        {
            get => _contentAlignment;

            set
            {
                _contentAlignment = value;
                OnPropertyChanged(nameof(ContentAlignment));
            }
        }

        /// <summary>
        /// Animates the current icon canvas to the given angle over length milliseconds, and does
        /// nothing when no icon is shown. Because the method is async void, a caller cannot await
        /// the end of the animation or catch an error from it.
        /// </summary>
        public async void RotateControl(double rotation, uint length)
        {
            if (_control != null)
            {
                await _control.RotateTo(rotation, length);
            }
        }

        /// <summary>
        /// Shrinks the whole button by 10 units along its longer side and back again, 75 ms each
        /// way, then waits 10 ms. For example, Width 200 and Height 50 give a scale of 190 / 200 =
        /// 0.95; equal sides use the height branch. OnPropertyChanged skips the Scale changes these
        /// animations raise.
        /// </summary>
        public async Task SimulateClick()
        {
            var scale = Width > Height ? (Width - 10) / Width : (Height - 10) / Height;
            await this.ScaleTo(scale, 75, Easing.CubicOut);
            await this.ScaleTo(1, 75, Easing.CubicIn);

            await Task.Delay(10);
        }

        private void ArrangeControls()
        {
            // The outer grid's columns 0 and 4 and rows 0 and 2 take the four border thicknesses
            // as absolute sizes. Columns 1 to 3 are set by the content alignment below.
            grid.ColumnDefinitions[0].Width = new GridLength(_borderWidth.Left, GridUnitType.Absolute);
            grid.ColumnDefinitions[4].Width = new GridLength(_borderWidth.Right, GridUnitType.Absolute);
            grid.RowDefinitions[0].Height = new GridLength(_borderWidth.Top, GridUnitType.Absolute);
            grid.RowDefinitions[2].Height = new GridLength(_borderWidth.Bottom, GridUnitType.Absolute);

            // Left gives the middle column all the width. Center puts star columns on both sides
            // of an auto-sized middle column. Right collapses only the right-hand column, so the
            // star column on the left pushes the middle one to the right edge. Any other value
            // keeps the column widths set by the previous build.
            switch (_contentAlignment)
            {
                case ContentAlignment.Left:
                    grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Absolute);
                    grid.ColumnDefinitions[2].Width = GridLength.Star;
                    grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Absolute);
                    break;
                case ContentAlignment.Center:
                    grid.ColumnDefinitions[1].Width = GridLength.Star;
                    grid.ColumnDefinitions[2].Width = GridLength.Auto;
                    grid.ColumnDefinitions[3].Width = GridLength.Star;
                    break;
                case ContentAlignment.Right:
                    grid.ColumnDefinitions[1].Width = GridLength.Star;
                    grid.ColumnDefinitions[2].Width = GridLength.Auto;
                    grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Absolute);
                    break;
            }

            // Everything below is rebuilt from scratch. The old children are removed, and one new
            // tap recognizer is shared by every view created afterwards, so a tap on any part
            // reaches OnTapped.
            layout.Children.Clear();
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapped;

            Grid imageGrid = null;

            // Only Start and End move the layout. Center, or any other value, keeps whatever
            // options the layout already has, including ones set by an earlier rebuild.
            switch (_horizontalTextAlignment)
            {
                case TextAlignment.Start:
                    layout.HorizontalOptions = LayoutOptions.Start;
                    break;
                case TextAlignment.End:
                    layout.HorizontalOptions = LayoutOptions.End;
                    break;
            }

            // The same rule applies vertically: only Start and End change the options.
            switch (_verticalTextAlignment)
            {
                case TextAlignment.Start:
                    layout.VerticalOptions = LayoutOptions.Start;
                    break;
                case TextAlignment.End:
                    layout.VerticalOptions = LayoutOptions.End;
                    break;
            }

            // A label is created only for non-blank text. Blank text leaves _label null, so the
            // Enabled setter then updates nothing and the Text setter rebuilds.
            if (!string.IsNullOrWhiteSpace(_text))
            {
                _label = new CustomLabel
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Text = _text,
                    TextColor = _enabled ? _textColor : Config.Colors.TextDisabledColor,
                    FontSize = _fontSize,
                    HorizontalTextAlignment = _horizontalTextAlignment,
                    VerticalTextAlignment = _verticalTextAlignment,
                    Margin = new Thickness(0),
                    GestureRecognizers = { tapGestureRecognizer }
                };
            }
            else
            {
                _label = null;
            }

            // The image sits in the centre cell of a 3 by 3 grid whose outer rows and columns are
            // stars, which keeps it centred. The centre cell is auto-sized unless ImageHeight or
            // ImageWidth is above zero.
            if (_imageSource != null)
            {
                imageGrid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };

                imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                if (_imageHeight > 0)
                {
                    imageGrid.RowDefinitions[1].Height = new GridLength(_imageHeight, GridUnitType.Absolute);
                }

                if (_imageWidth > 0)
                {
                    imageGrid.ColumnDefinitions[1].Width = new GridLength(_imageWidth, GridUnitType.Absolute);
                }

                // For an image on the left or right, the star columns collapse, so the grid is
                // only as wide as the image but still centres it vertically. For an image on the
                // top or bottom, the star rows collapse instead.
                switch (_imageOrientation)
                {
                    case ImageOrientation.Left:
                    case ImageOrientation.Right:
                        imageGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Absolute);
                        imageGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Absolute);
                        break;
                    case ImageOrientation.Top:
                    case ImageOrientation.Bottom:
                        imageGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Absolute);
                        imageGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Absolute);
                        break;
                }

                _image = new Image
                {
                    Source = _imageSource,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    GestureRecognizers = { tapGestureRecognizer }
                };

                imageGrid.Children.Add(_image, 1, 1);
            }
            else
            {
                _image = null;
                imageGrid = null;
            }

            // With both image and text, the two are wrapped in a stack whose direction follows
            // ImageOrientation. Left and Top put the image first; Right and Bottom put the text
            // first.
            if (_image != null && _label != null)
            {
                var stack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = Device.RuntimePlatform == Device.iOS ? 1.6 : 2.0,
                    GestureRecognizers = { tapGestureRecognizer }
                };

                switch (_imageOrientation)
                {
                    case ImageOrientation.Left:
                    case ImageOrientation.Right:
                        stack.Orientation = StackOrientation.Horizontal;
                        break;
                    case ImageOrientation.Top:
                    case ImageOrientation.Bottom:
                        stack.Orientation = StackOrientation.Vertical;
                        break;
                }

                if (_imageOrientation == ImageOrientation.Left || _imageOrientation == ImageOrientation.Top)
                {
                    stack.Children.Add(imageGrid);
                    stack.Children.Add(_label);
                }
                else
                {
                    stack.Children.Add(_label);
                    stack.Children.Add(imageGrid);
                }

                layout.Children.Add(stack);
            }
            else
            {
                // With only one of the two, it is added to the layout directly. With neither, the
                // layout holds nothing until the icon is added.
                if (_image != null)
                {
                    layout.Children.Add(imageGrid);
                }
                if (_label != null)
                {
                    layout.Children.Add(_label);
                }
            }

            // The icon canvas is created only for a type other than None and is placed before or
            // after the content. Top and Bottom also switch the layout to vertical, while Left and
            // Right leave its current orientation unchanged.
            if (_controlImageType != ControlImageType.None)
            {
                _control = new SKCanvasView
                {
                    WidthRequest = _controlWidth,
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(2.4, 0) : new Thickness(3, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    Rotation = _controlRotation,
                    GestureRecognizers = { tapGestureRecognizer }
                };

                // The height follows the icon's proportions. With the default width of 18, Camera
                // gets 18 × 0.77 ≈ 13.9, Search and StationList get 18 × 0.83 ≈ 14.9, and every
                // other type gets a square 18.
                switch (_controlImageType)
                {
                    case ControlImageType.Camera:
                        _control.HeightRequest = _controlWidth * 0.77F;
                        break;
                    case ControlImageType.Search:
                    case ControlImageType.StationList:
                        _control.HeightRequest = _controlWidth * 0.83F;
                        break;
                    default:
                        _control.HeightRequest = _controlWidth;
                        break;
                }

                // Each rebuild subscribes the paint handler on the new canvas. The previous canvas
                // was already taken out of the layout by the Clear above.
                _control.PaintSurface += OnControlPaint;

                switch (_controlOrientation)
                {
                    case ControlOrientation.Left:
                        layout.Children.Insert(0, _control);
                        break;
                    case ControlOrientation.Right:
                        layout.Children.Add(_control);
                        break;
                    case ControlOrientation.Top:
                        layout.Orientation = StackOrientation.Vertical;
                        layout.Children.Insert(0, _control);
                        break;
                    case ControlOrientation.Bottom:
                        layout.Orientation = StackOrientation.Vertical;
                        layout.Children.Add(_control);
                        break;
                }
            }
            else
            {
                _control = null;
            }

            // From this point on, every property change that OnPropertyChanged does not filter out
            // rebuilds the layout.
            _controlsArranged = true;
        }

        /// <summary>
        /// Paint handler for the border layer. The paint is chosen in this order: the border colour
        /// with its alpha when the border is visible, else the gradient when either gradient colour
        /// is set, else the plain background colour. A transparent background with a visible border
        /// gives only a stroked outline; every other case fills the whole shape, so a visible
        /// border over an opaque background fills it with the border colour.
        /// </summary>
        private void OnPaintBorder(object sender, SKPaintSurfaceEventArgs e)
        {
            if (e == null || e.Surface == null || e.Surface.Canvas == null)
            {
                return;
            }

            var paint = new SKPaint();
            var clipBounds = e.Surface.Canvas.LocalClipBounds;

            e.Surface.Canvas.Clear();

            paint.IsAntialias = true;
            if (_borderVisible)
            {
                paint.Color = _borderColor.ToSKColor().WithAlpha(_borderColorAlpha);
            }
            else if (_backColor1 != Color.Transparent || _backColor2 != Color.Transparent)
            {
                // The gradient runs between p1 and p2 in surface pixels: down the height, across
                // the width, or corner to corner. Both points stay at the origin for any other
                // orientation value.
                var p1 = new SKPoint(0, 0);
                var p2 = new SKPoint(0, 0);
                switch (_backColorGradientOrientation)
                {
                    case GradientOrientation.TopBottom:
                        p1 = new SKPoint(0, 0);
                        p2 = new SKPoint(0, clipBounds.Height);
                        break;
                    case GradientOrientation.LeftRight:
                        p1 = new SKPoint(0, 0);
                        p2 = new SKPoint(clipBounds.Width, 0);
                        break;
                    case GradientOrientation.TopLeftBottomRight:
                        if (_isRound)
                        {
                            // For a round button, the diagonal ends are taken on the ellipse
                            // inscribed in the bounds at the two fixed angles. Each coordinate is
                            // rounded away from zero to a whole pixel, so the ramp follows the
                            // shape instead of the bounding box corners.
                            p1 = new SKPoint((float)Math.Round(clipBounds.MidX + clipBounds.Width / 2 * Math.Cos(3.9269908169872414), MidpointRounding.AwayFromZero), (float)Math.Round(clipBounds.MidY + clipBounds.Height / 2 * Math.Sin(3.9269908169872414), MidpointRounding.AwayFromZero));
                            p2 = new SKPoint((float)Math.Round(clipBounds.MidX + clipBounds.Width / 2 * Math.Cos(0.7853981633974483), MidpointRounding.AwayFromZero), (float)Math.Round(clipBounds.MidY + clipBounds.Height / 2 * Math.Sin(0.7853981633974483), MidpointRounding.AwayFromZero));
                        }
                        else
                        {
                            p1 = new SKPoint(0, 0);
                            p2 = new SKPoint(clipBounds.Width, clipBounds.Height);
                        }
                        break;
                }
                // Repeat tiling repeats the two-stop ramp beyond p1 and p2 instead of holding the
                // end colours.
                paint.Shader = SKShader.CreateLinearGradient(p1, p2, new[] { _backColor1.ToSKColor(), _backColor2.ToSKColor() }, new[] { 0f, 1f }, SKShaderTileMode.Repeat);
            }
            else
            {
                paint.Color = _backColor.ToSKColor();
            }

            if (_backColor == Color.Transparent && _borderVisible)
            {
                paint.IsStroke = true;
                // The stroke width equals the surface's bytes per pixel, for example 4 on a 32-bit
                // surface. The rectangle is inset by half of that so the whole stroke stays inside
                // the bounds: a 100 × 40 surface gives an outline from (2, 2) to (98, 38).
                paint.StrokeWidth = e.Info.BytesPerPixel;

                var cRect = new SKRect(
                    clipBounds.Left + paint.StrokeWidth / 2,
                    clipBounds.Top + paint.StrokeWidth / 2,
                    clipBounds.Right - paint.StrokeWidth / 2,
                    clipBounds.Bottom - paint.StrokeWidth / 2);

                if (!_isRound)
                {
                    e.Surface.Canvas.DrawRoundRect(cRect, _cornerRadius, _cornerRadius, paint);
                }
                else
                {
                    // The radius is half the shorter side minus one pixel. For the 96 × 36 inset
                    // rectangle above, that is 36 / 2 - 1 = 17.
                    var cRadius = cRect.Height < cRect.Width ? cRect.Height / 2 - 1 : cRect.Width / 2 - 1;
                    e.Surface.Canvas.DrawCircle(cRect.MidX, cRect.MidY, cRadius, paint);
                }
            }
            else
            {
                if (!_isRound)
                {
                    e.Surface.Canvas.DrawRoundRect(clipBounds, _cornerRadius, _cornerRadius, paint);
                }
                else
                {
                    // The same rule is applied to the full bounds: a 100 × 40 surface gives a
                    // radius of 19, centred at (50, 20).
                    var cRadius = clipBounds.Height < clipBounds.Width ? clipBounds.Height / 2 - 1 : clipBounds.Width / 2 - 1;
                    e.Surface.Canvas.DrawCircle(clipBounds.MidX, clipBounds.MidY, cRadius, paint);
                }
            }

            // Flush pushes the pending drawing to the surface, and Save then pushes the canvas
            // state onto its save stack.
            e.Surface.Canvas.Flush();
            e.Surface.Canvas.Save();
        }

        /// <summary>
        /// Paint handler for the background layer. It draws only while the border is visible;
        /// otherwise it leaves the surface cleared, and the border handler paints the fill itself.
        /// The fill is the gradient when either gradient colour is set, else the plain background
        /// colour, drawn as a rounded rectangle or a circle over the full bounds.
        /// </summary>
        private void OnPaintBackground(object sender, SKPaintSurfaceEventArgs e)
        {
            if (e == null || e.Surface == null || e.Surface.Canvas == null)
            {
                return;
            }

            var paint = new SKPaint();
            var clipBounds = e.Surface.Canvas.LocalClipBounds;

            e.Surface.Canvas.Clear();

            paint.IsAntialias = true;
            if (_borderVisible)
            {
                // The gradient end points follow the same rules as in the border handler, so both
                // layers line up.
                if (_backColor1 != Color.Transparent || _backColor2 != Color.Transparent)
                {
                    var p1 = new SKPoint(0, 0);
                    var p2 = new SKPoint(0, 0);
                    switch (_backColorGradientOrientation)
                    {
                        case GradientOrientation.TopBottom:
                            p1 = new SKPoint(0, 0);
                            p2 = new SKPoint(0, clipBounds.Height);
                            break;
                        case GradientOrientation.LeftRight:
                            p1 = new SKPoint(0, 0);
                            p2 = new SKPoint(clipBounds.Width, 0);
                            break;
                        case GradientOrientation.TopLeftBottomRight:
                            if (_isRound)
                            {
                                p1 = new SKPoint((float)Math.Round(clipBounds.MidX + clipBounds.Width / 2 * Math.Cos(3.9269908169872414), MidpointRounding.AwayFromZero), (float)Math.Round(clipBounds.MidY + clipBounds.Height / 2 * Math.Sin(3.9269908169872414), MidpointRounding.AwayFromZero));
                                p2 = new SKPoint((float)Math.Round(clipBounds.MidX + clipBounds.Width / 2 * Math.Cos(0.7853981633974483), MidpointRounding.AwayFromZero), (float)Math.Round(clipBounds.MidY + clipBounds.Height / 2 * Math.Sin(0.7853981633974483), MidpointRounding.AwayFromZero));
                            }
                            else
                            {
                                p1 = new SKPoint(0, 0);
                                p2 = new SKPoint(clipBounds.Width, clipBounds.Height);
                            }
                            break;
                    }
                    paint.Shader = SKShader.CreateLinearGradient(p1, p2, new[] { _backColor1.ToSKColor(), _backColor2.ToSKColor() }, new[] { 0f, 1f }, SKShaderTileMode.Repeat);
                }
                else
                {
                    paint.Color = _backColor.ToSKColor();
                }
                if (!_isRound)
                {
                    e.Surface.Canvas.DrawRoundRect(clipBounds, _cornerRadius, _cornerRadius, paint);
                }
                else
                {
                    var cRadius = clipBounds.Height < clipBounds.Width ? clipBounds.Height / 2 - 1 : clipBounds.Width / 2 - 1;
                    e.Surface.Canvas.DrawCircle(clipBounds.MidX, clipBounds.MidY, cRadius, paint);
                }

                e.Surface.Canvas.Flush();
                e.Surface.Canvas.Save();
            }
        }

        /// <summary>
        /// Paint handler for the icon canvas. It draws the path built by ImageHelper for the
        /// current type, in ControlColor with ControlColorAlpha, scaled to the surface bounds. When
        /// the type is None it draws nothing and does not clear the surface.
        /// </summary>
        private void OnControlPaint(object sender, SKPaintSurfaceEventArgs e)
        {
            if (e == null || e.Surface == null || e.Surface.Canvas == null)
            {
                return;
            }

            if (_controlImageType != ControlImageType.None)
            {
                var paint = new SKPaint();
                var clipBounds = e.Surface.Canvas.LocalClipBounds;
                // Example: a 36-pixel-wide surface gives a base stroke of 4. ZoomIn and ZoomOut
                // double it to 8, Position, Edit and Fault halve it to 2, and Camera uses a third,
                // about 1.33.
                var strokeWidth = clipBounds.Width / _strokeWidthDivisor;

                e.Surface.Canvas.Clear();

                paint.IsAntialias = true;
                paint.Color = _controlColor.ToSKColor().WithAlpha(_controlColorAlpha);
                // Square caps extend each stroke end by half the stroke width, which ImageHelper
                // receives as its second argument.
                paint.StrokeCap = SKStrokeCap.Square;
                paint.StrokeWidth = strokeWidth;
                paint.IsStroke = true;

                switch (_controlImageType)
                {
                    case ControlImageType.Arrow:
                        switch (_arrowOrientation)
                        {
                            case ArrowOrientation.Left:
                                e.Surface.Canvas.DrawPath(ImageHelper.GetLeftArrowPath(clipBounds, paint.StrokeWidth), paint);
                                break;
                            case ArrowOrientation.Top:
                                e.Surface.Canvas.DrawPath(ImageHelper.GetTopArrowPath(clipBounds, paint.StrokeWidth), paint);
                                break;
                            case ArrowOrientation.Right:
                                e.Surface.Canvas.DrawPath(ImageHelper.GetRightArrowPath(clipBounds, paint.StrokeWidth), paint);
                                break;
                            case ArrowOrientation.Bottom:
                                e.Surface.Canvas.DrawPath(ImageHelper.GetBottomArrowPath(clipBounds, paint.StrokeWidth), paint);
                                break;
                        }
                        break;
                    case ControlImageType.Cross:
                        e.Surface.Canvas.DrawPath(ImageHelper.GetCrossPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.ZoomIn:
                        paint.StrokeWidth = strokeWidth * 2;
                        e.Surface.Canvas.DrawPath(ImageHelper.GetZoomInPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.ZoomOut:
                        paint.StrokeWidth = strokeWidth * 2;
                        e.Surface.Canvas.DrawPath(ImageHelper.GetZoomOutPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.Close:
                        e.Surface.Canvas.DrawPath(ImageHelper.GetClosePath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.Position:
                        paint.StrokeWidth = strokeWidth / 2;

                        e.Surface.Canvas.DrawPath(ImageHelper.GetPositionPath(clipBounds, paint.StrokeWidth), paint);
                        paint.IsStroke = false;
                        // The centre dot is filled, with a radius of one sixth of the smaller of
                        // Right and Bottom. These equal the width and height when the bounds start
                        // at zero, so a 36 × 36 surface gives a radius of 6.
                        e.Surface.Canvas.DrawCircle(clipBounds.MidX, clipBounds.MidY, (clipBounds.Right <= clipBounds.Bottom ? clipBounds.Right : clipBounds.Bottom) / 6, paint);
                        break;
                    case ControlImageType.StationList:
                        // StationList is filled instead of stroked, but the base stroke width is
                        // still passed to the path builder.
                        paint.IsStroke = false;

                        e.Surface.Canvas.DrawPath(ImageHelper.GetStationListPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.Menu:

                        e.Surface.Canvas.DrawPath(ImageHelper.GetMenuPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.Search:

                        e.Surface.Canvas.DrawPath(ImageHelper.GetSearchPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.Camera:
                        paint.StrokeWidth = strokeWidth / 3;

                        e.Surface.Canvas.DrawPath(ImageHelper.GetCameraPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.Edit:
                        paint.StrokeWidth = strokeWidth / 2;

                        e.Surface.Canvas.DrawPath(ImageHelper.GetEditPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.Fault:
                        paint.StrokeWidth = strokeWidth / 2;

                        e.Surface.Canvas.DrawPath(ImageHelper.GetFaultTrianglePath(clipBounds, paint.StrokeWidth), paint);
                        // The triangle is stroked first and the lightning bolt is then filled in
                        // the same colour. The order matters because IsStroke is switched off
                        // between the two draws.
                        paint.IsStroke = false;

                        e.Surface.Canvas.DrawPath(ImageHelper.GetFaultLightningPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                    case ControlImageType.Navigation:

                        e.Surface.Canvas.DrawPath(ImageHelper.GetNavigationLinePath(clipBounds, paint.StrokeWidth), paint);
                        // The line is stroked, then the arrow head is filled, in the same
                        // order-dependent way as the fault icon.
                        paint.IsStroke = false;
                        e.Surface.Canvas.DrawPath(ImageHelper.GetNavigationArrowHeadPath(clipBounds, paint.StrokeWidth), paint);
                        break;
                }

                e.Surface.Canvas.Flush();
                e.Surface.Canvas.Save();
            }
        }

        /// <summary>
        /// Ignores taps while disabled. The press animation is awaited first, so Clicked fires
        /// about 160 ms after the tap (75 + 75 + 10). Because the handler is async void, an
        /// exception from a Clicked handler is not returned to any caller.
        /// </summary>
        private async void OnTapped(object sender, EventArgs e)
        {
            if (_enabled)
            {
                if (_animationEnabled)
                {
                    await SimulateClick();
                }

                Clicked?.Invoke(this, e);
            }
        }

        /// <summary>
        /// The build runs while the renderer is still changing, so the children exist before the
        /// renderer is attached.
        /// </summary>
        protected override void OnPropertyChanging(string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);

            // The first full layout build happens here, just before a renderer is attached.
            // Properties set from XAML before this point only store their values, because
            // _controlsArranged is still false.
            if (propertyName == "Renderer")
            {
                ArrangeControls();
            }
        }

        /// <summary>
        /// After the first build, any property change rebuilds the layout, including changes raised
        /// by the base view itself. Scale is skipped so the press animation does not rebuild on
        /// every frame, and Renderer is skipped because OnPropertyChanging has just built the
        /// layout.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (_controlsArranged && propertyName != "Scale" && propertyName != "Renderer")
            {
                ArrangeControls();
            }
        }
    }
}
