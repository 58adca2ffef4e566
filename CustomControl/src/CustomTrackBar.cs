/*
 * Implements a Windows Forms slider control whose value stays between Minimum and Maximum and can
 * be changed by dragging, clicking the track, the mouse wheel or the keyboard. All geometry and
 * drawing go to a renderer object chosen by Orientation: pixel-to-value conversion, the slider and
 * track hit rectangles, tick offsets and OnPaint all call into it. Mouse input runs from
 * OnMouseDown, which either starts a drag with a pointer offset or jumps to the clicked track
 * value, through OnMouseMove while previewing, to OnMouseUp, which ends the drag. User-driven
 * changes go through ChangeControlValue, which clamps, repaints and raises Scroll only for mouse
 * input. Most appearance setters store a value only when it differs and then invalidate to force a
 * repaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControl
{
    /// <summary>
    /// Gives the control the stock TrackBar toolbox image and makes Value and Scroll the designer's
    /// default property and event.
    /// </summary>
    [ToolboxBitmap(typeof(TrackBar))]
    [DefaultProperty("Value"), DefaultEvent("Scroll")]
    public class CustomTrackBar : Control
    {
        /// <summary>
        /// All three delegates have the same sender/EventArgs signature as EventHandler;
        /// MaximumChanged, MinimumChanged and Scroll are declared with them.
        /// </summary>
        public delegate void MaximumChangedDelegate(object sender, EventArgs e);

        public delegate void MinimumChangedDelegate(object sender, EventArgs e);

        public delegate void ScrollDelegate(object sender, EventArgs e);

        /// <summary>
        /// OnKeyDown tests only NoKeyChange and LeftAndRightArrowKeys by name, so
        /// UpAndDownArrowKeys and Custom both fall into its Up/Down branch.
        /// </summary>
        public enum CustomTrackBarKeyChangeOption
        {
            NoKeyChange,
            LeftAndRightArrowKeys,
            UpAndDownArrowKeys,
            Custom
        }

        /// <summary>
        /// Also the argument to GetTickPixelPosition, which hands it to the renderer to get the
        /// pixel offset of that tick row.
        /// </summary>
        public enum CustomTrackBarTickPosition
        {
            TopLeft,
            BottomRight,
            Both
        }

        /// <summary>
        /// How tick positions are chosen, as the TickSource description states: Range follows
        /// TickFrequency, Number follows NumTicks, Custom uses the custom arrays and Mixed combines
        /// Range with Custom.
        /// </summary>
        public enum CustomTrackBarTickSource
        {
            None,
            Range,
            Number,
            Custom,
            Mixed
        }

        public enum CustomTrackBarTickType
        {
            None,
            Ticks
        }

        public enum CustomTrackBarTrackFill
        {
            None,
            FromMin,
            FromMax
        }

        /// <summary>
        /// Raised from the Maximum setter only when the stored maximum actually changes, after
        /// Value has already been pulled down to fit.
        /// </summary>
        [Description("Occurs when the maximum changes.")]
        public event MaximumChangedDelegate MaximumChanged;

        /// <summary>
        /// Raised from the Minimum setter only on a real change, after Value has already been
        /// pulled up to fit.
        /// </summary>
        [Description("Occurs when the minimum changes.")]
        public event MinimumChangedDelegate MinimumChanged;

        /// <summary>
        /// Raised by ChangeControlValue only for mouse-driven changes (drag, track click, wheel);
        /// keyboard changes and direct assignments to Value do not raise it.
        /// </summary>
        [Description("Occurs when the TrackBar slider moves.")]
        public event ScrollDelegate Scroll;

        /// <summary>
        /// Together with _minimum at 0 this gives a default range of 0..100, matching the
        /// DefaultValue attributes on Minimum and Maximum.
        /// </summary>
        private int _maximum = 100;

        /// <summary>
        /// Replaced whenever Orientation changes; each renderer receives this control in its
        /// constructor.
        /// </summary>
        private CustomTrackBarRenderer _renderer;

        private int _minimum;

        private int _value;

        /// <summary>
        /// Distance from the pointer to the slider centre, captured at mouse down and added to
        /// later pointer positions so the grabbed point keeps its place relative to the cursor
        /// while dragging.
        /// </summary>
        private int _mousePointerXOffset;

        private int _mousePointerYOffset;

        /// <summary>
        /// True from a left-button press on the slider until the next left-button release; while
        /// set, OnMouseMove turns pointer movement into value changes.
        /// </summary>
        private bool _isPreviewing;

        /// <summary>
        /// Set to Value when a drag starts; nothing in this class changes it afterwards.
        /// </summary>
        private int _previewValue;

        /// <summary>
        /// Recomputed from the slider rectangle on every mouse move and cleared on mouse leave.
        /// </summary>
        private bool _isSliderHovered;

        private Size _sliderButtonSize = new Size(10, 20);

        private bool _autoSize;

        private Orientation _orientation;

        private CustomTrackBarKeyChangeOption _keyChangeOption = CustomTrackBarKeyChangeOption.UpAndDownArrowKeys;

        private bool _lockedControl;

        private bool _highlightWhenHovered;

        private int _smallChange = 1;

        private int _largeChange = 5;

        private Keys[] _keyChangeArray;

        /// <summary>
        /// The NumTicks setter keeps this between 2 and 50000.
        /// </summary>
        private int _numTicks = 11;

        /// <summary>
        /// Both tick widths must stay positive; their setters throw on zero or less.
        /// </summary>
        private int _tickWidth = 1;

        private int _tickWidth2 = 1;

        private int _tickHeight = 5;

        private CustomTrackBarTickSource _tickSource = CustomTrackBarTickSource.Range;

        private int _tickFrequency = 10;

        private int _tickSpacing = 1;

        private int[] _customTickArray;

        private int[] _customTickArray2;

        private bool _drawCustomArray2First;

        private Color _tickColor = Color.FromArgb(80, 80, 80);

        private Color _tickColor2 = Color.FromArgb(80, 80, 80);

        private CustomTrackBarTickType _tickType = CustomTrackBarTickType.Ticks;

        private bool _allowMouseWheelChange = true;

        private CustomTrackBarTickPosition _tickPosition = 
            CustomTrackBarTickPosition.BottomRight;

        private CustomTrackBarTrackFill _trackStyle = CustomTrackBarTrackFill.FromMin;

        private Color _trackFillColor = Color.FromArgb(100, 100, 100);

        private Color _trackBackgroundColor = Color.Transparent;

        private Color _trackBorderColor = Color.Black;

        /// <summary>
        /// The TrackThickness setter clamps this to between 0 and the control's height at the time
        /// of assignment.
        /// </summary>
        private int _trackThickness = 5;

        /// <summary>
        /// The three bitmaps start as null and are handed to the renderer on every paint, together
        /// with Enabled.
        /// </summary>
        private Bitmap _sliderBitmap;

        private Bitmap _highlightedSliderBitmap;

        private Bitmap _disabledSliderBitmap;

        public CustomTrackBar()
        {
            // UserPaint with AllPaintingInWmPaint lets OnPaint draw everything, the buffering
            // flags reduce flicker, ResizeRedraw repaints on every size change and
            // SupportsTransparentBackColor permits a transparent BackColor.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |ControlStyles.SupportsTransparentBackColor | 
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer|
                     ControlStyles.OptimizedDoubleBuffer, true);
            // Matches the default Orientation of Horizontal; this is needed because the
            // Orientation setter only swaps renderers when the value differs, so assigning
            // Horizontal never creates one.
            _renderer = new HorizontalCustomTrackBarRenderer(this);
        }


        /// <summary>
        /// Public wrappers over the current renderer, so their results change when Orientation
        /// swaps it.
        /// </summary>
        public int GetPixelPositionFromValue(int value)
        {
            return _renderer.TrackValueToPixelLocation(value);
        }

        public int GetValueFromPixelPosition(int pixel)
        {
            return _renderer.PixelLocationToTrackValue(pixel);
        }


        /// <summary>
        /// Returns the renderer's pixel offset for the requested tick row.
        /// </summary>
        public int GetTickPixelPosition(CustomTrackBarTickPosition pos)
        {
            return _renderer.GetTickPixelOffset(pos);
        }

        /// <summary>
        /// Assigning either preview property always invalidates, so the control repaints when a
        /// drag starts or ends.
        /// </summary>
        [Browsable(false)]
        internal bool IsPreviewing
        {
            get { return _isPreviewing; }
            private set
            {
                _isPreviewing = value;
                Invalidate();
            }
        }

        
        [Browsable(false)]
        internal int PreviewValue
        {
            get { return _previewValue; }
            private set
            {
                _previewValue = value;
                Invalidate();
            }
        }


        [Browsable(false)]
        internal bool IsSliderHovered
        {
            get { return _isSliderHovered; }
            // Unlike the preview setters, this repaints only on a real change, because OnMouseMove
            // assigns it on every pointer move.
            set
            {
                if (value != _isSliderHovered)
                {
                    _isSliderHovered = value;
                    Invalidate();
                }
            }
        }


        [Description("The graphics position in pixels," +
                     " from the left edge of the track, of the first tick")]
        public int TickFieldStart => _renderer.TrackValueToPixelLocation(_minimum);

        [Description("The graphics position in pixels," +
                     " from the left edge of the track, of the last tick")]
        public int TickFieldEnd => _renderer.TrackValueToPixelLocation(_maximum);

        /// <summary>
        /// Counts both end pixels: if Minimum maps to pixel 5 and Maximum to pixel 105,
        /// TickFieldStart is 5, TickFieldEnd is 105 and TickFieldWidth is 101.
        /// </summary>
        [Description("The width in pixels of the tick field")]
        public int TickFieldWidth => _renderer.TrackValueToPixelLocation(_maximum) - _renderer.TrackValueToPixelLocation(_minimum) + 1;

        /// <summary>
        /// Always reads as empty, and any assignment stores an empty string in the base Text, so
        /// the control never carries caption text.
        /// </summary>
        [Browsable(false)]
        public string Text
        {
            get { return ""; }
            set { base.Text = ""; }
        }

        /// <summary>
        /// When true, every mouse and key handler below returns early, but hover tracking in
        /// OnMouseMove runs before its lock check.
        /// </summary>
        [Category("Behavior"), Description("True to lock control from moving by mouse or keyboard"),
         DefaultValue(false), Bindable(false)]
        public bool LockedControl
        {
            get { return _lockedControl; }
            set
            {
                if (value != _lockedControl)
                {
                    _lockedControl = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(false), Browsable(true), Category("Behavior")]
        [Description("Draw the highlight bitmap when the slider is hovered over")]
        [Bindable(false)]
        public bool HighlightWhenHovered
        {
            get { return _highlightWhenHovered; }
            set
            {
                if (value != _highlightWhenHovered)
                {
                    _highlightWhenHovered = value;
                    // OnResize(null) raises the Resize event with null EventArgs, so Resize
                    // handlers must not assume their argument is set.
                    OnResize(null);
                    Invalidate();
                }
            }
        }


        [Description("Orientation"), Category("Appearance")]
        [Bindable(false), DefaultValue(typeof(Orientation), "Horizontal")]
        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                if (value != _orientation)
                {
                    _orientation = value;

                    // Swaps in a renderer for the new axis; the old renderer is simply dropped.
                    switch (_orientation)
                    {
                        case Orientation.Horizontal:
                            _renderer = new HorizontalCustomTrackBarRenderer(this);
                            break;
                        case Orientation.Vertical:
                            _renderer = new VerticalCustomTrackBarRenderer(this);
                            break;
                    }
                }


                // Runs even when the orientation is unchanged.
                Invalidate();
            }
        }


        [Description("Fill direction")]
        [Bindable(false), DefaultValue(typeof(CustomTrackBarTrackFill), "FromMin"),
         Category("Behavior")]
        public CustomTrackBarTrackFill TrackStyle
        {
            get { return _trackStyle; }
            set
            {
                if (value != _trackStyle)
                {
                    _trackStyle = value;


                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(Color), "100, 100, 100"), Description("Track fill color"), Category("Appearance"), Bindable(false)]
        public Color TrackFillColor
        {
            get { return _trackFillColor; }
            set
            {
                if (value != _trackFillColor)
                {
                    _trackFillColor = value;
                    Invalidate();
                }
            }
        }

        [Bindable(false), Category("Appearance"), Description("Track background color")]
        [DefaultValue(typeof(Color), "Transparent")]
        public Color TrackBackgroundColor
        {
            get { return _trackBackgroundColor; }
            set
            {
                if (value != _trackBackgroundColor)
                {
                    _trackBackgroundColor = value;
                    Invalidate();
                }
            }
        }


        [Category("Appearance"), Description("Track border color"), Bindable(false), DefaultValue(typeof(Color), "Black")]
        public Color TrackBorderColor
        {
            get { return _trackBorderColor; }
            set
            {
                if (value != _trackBorderColor)
                {
                    _trackBorderColor = value;
                    Invalidate();
                }
            }
        }

        [Bindable(false), DefaultValue(5), Description("Track thickness"), Category("Appearance")]
        public int TrackThickness
        {
            get { return _trackThickness; }
            set
            {
                // For a control 20 pixels high, 30 is stored as 20 and -3 as 0; the clamp is not
                // reapplied if the control is later resized.
                if (value < 0)
                {
                    value = 0;
                }

                if (value > Size.Height)
                {
                    value = Size.Height;
                }

                if (value != _trackThickness)

                {
                    _trackThickness = value;

                    Invalidate();
                }
            }
        }


        [Description("Size of the slider"), Bindable(false), Category("Appearance"), DefaultValue(typeof(Size), "10, 20")]
        public Size SliderButtonSize
        {
            get { return _sliderButtonSize; }
            set
            {
                if (value != _sliderButtonSize)
                {
                    _sliderButtonSize = value;
                    OnResize(null);
                    Invalidate();
                }
            }
        }


        [Bindable(false), Description("Normal slider bitmap"), Category("Appearance"), DefaultValue(null)]
        public Bitmap SliderBitmap
        {
            get { return _sliderBitmap; }
            set
            {
                // Bitmap has no equality operator of its own, so this compares references:
                // assigning a different Bitmap with identical pixels still repaints.
                if (value != _sliderBitmap)
                {
                    _sliderBitmap = value;
                    Invalidate();
                }
            }
        }

        [Description("Highlighted slider bitmap"), Bindable(false), Category("Appearance"), DefaultValue(null)]
        public Bitmap HighlightedSliderBitmap
        {
            get { return _highlightedSliderBitmap; }
            set
            {
                if (value != _highlightedSliderBitmap)
                {
                    _highlightedSliderBitmap = value;
                    Invalidate();
                }
            }
        }

        [Category("Appearance"), DefaultValue(null), Bindable(false), Description("Disabled slider bitmap")]
        public Bitmap DisabledSliderBitmap
        {
            get { return _disabledSliderBitmap; }
            set
            {
                if (value != _disabledSliderBitmap)
                {
                    _disabledSliderBitmap = value;
                    Invalidate();
                }
            }
        }


        [Category("Appearance"), Description("Tick mark setting"),
         DefaultValue(typeof(CustomTrackBarTickType), "Ticks"), Bindable(false)]
        public CustomTrackBarTickType TickType
        {
            get { return _tickType; }
            set
            {
                if (value != _tickType)
                {
                    _tickType = value;
                    OnResize(null);
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(CustomTrackBarTickSource), "Range"), Bindable(false),
         Description("Select the source for the ticks." +
                     " Number = specified by NumTicks, Range = determined by " +
                     "TickFrequency, Custom = custom array, Mixed = Range+Custom"),
         Category("Appearance"), Browsable(true)]
        public CustomTrackBarTickSource TickSource
        {
            get { return _tickSource; }
            set
            {
                if (value != _tickSource)
                {
                    _tickSource = value;


                    Invalidate();
                }
            }
        }


        [DefaultValue(typeof(int[]), null), Description("Custom tick marks"), Bindable(false), Category("Appearance")]
        public int[] CustomTickArray
        {
            get { return _customTickArray; }
            set
            {
                // Arrays compare by reference, so editing elements of the current array in place
                // does not repaint; assign a new array to trigger Invalidate.
                if (value != _customTickArray)
                {
                    _customTickArray = value;
                    Invalidate();
                }
            }
        }


        [Description("Custom tick marks set #2"), Bindable(false),
         DefaultValue(typeof(int[]), null), Category("Appearance")]
        public int[] CustomTickArray2
        {
            get { return _customTickArray2; }
            set
            {
                if (value != _customTickArray2)
                {
                    _customTickArray2 = value;
                    Invalidate();
                }
            }
        }


        [DefaultValue(false), Description("Draw custom tick array #2 first"), Bindable(false), Category("Appearance")]
        public bool DrawCustomArray2First
        {
            get { return _drawCustomArray2First; }
            set
            {
                if (value != _drawCustomArray2First)
                {
                    _drawCustomArray2First = value;
                    Invalidate();
                }
            }
        }


        [Description("The number of positions between tick marks"), Bindable(false), Browsable(true),
         DefaultValue(10), Category("Appearance")]
        public int TickFrequency
        {
            get { return _tickFrequency; }
            set
            {
                if (value != _tickFrequency)
                {
                    _tickFrequency = value;


                    Invalidate();
                }
            }
        }

        [Bindable(false), Description("Position of ticks"), DefaultValue(typeof(CustomTrackBarTickPosition), "BottomRight"),
         Category("Appearance")]
        public CustomTrackBarTickPosition TickPosition
        {
            get { return _tickPosition; }
            set
            {
                if (value != _tickPosition)
                {
                    _tickPosition = value;
                    OnResize(null);
                    Invalidate();
                }
            }
        }


        [Description("Number of ticks drawn"), Bindable(false), DefaultValue(11), Category("Appearance")]
        public int NumTicks
        {
            get { return _numTicks; }
            set
            {
                // Values outside 2..50000 throw before anything is stored, so the old count stays
                // in place; for example 1 and 60000 are both rejected.
                if (value < 2)
                {
                    throw new ArgumentOutOfRangeException("Need at least two ticks!");
                }

                if (value > 50000)
                {
                    throw new ArgumentOutOfRangeException("Number of ticks cannot be greater than 50000!");
                }

                if (value != _numTicks)
                {
                    _numTicks = value;
                    Invalidate();
                }
            }
        }


        [DefaultValue(1), Bindable(false), Category("Appearance"), Description("Width of ticks")]
        public int TickWidth
        {
            get { return _tickWidth; }
            set
            {
                // Zero or negative widths throw and leave the old width unchanged.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Tick width must be greater than zero");
                }

                if (value != _tickWidth)
                {
                    _tickWidth = value;
                    OnResize(null);
                    Invalidate();
                }
            }
        }

        [Bindable(false), DefaultValue(1), Category("Appearance"), Description("Width of ticks in custom tick array 2")]
        public int TickWidth2
        {
            get { return _tickWidth2; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Tick width must be greater than zero");
                }

                if (value != _tickWidth2)
                {
                    _tickWidth2 = value;
                    OnResize(null);
                    Invalidate();
                }
            }
        }


        [DefaultValue(1), Bindable(false), Description("Spacing between ticks and slider"), Category("Appearance")]
        public int TickSpacing
        {
            get { return _tickSpacing; }
            set
            {
                if (value != _tickSpacing)
                {
                    _tickSpacing = value;


                    Invalidate();
                }
            }
        }


        [DefaultValue(5), Bindable(false), Description("Height of ticks"), Category("Appearance")]
        public int TickHeight
        {
            get { return _tickHeight; }
            set
            {
                // Zero or negative heights throw and leave the old height unchanged.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Tick height must be greater than zero");
                }

                if (value != _tickHeight)
                {
                    _tickHeight = value;
                    OnResize(null);
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(Color), "80, 80, 80"), Bindable(false), Category("Appearance"),
         Description("Color of ticks")]
        public Color TickColor
        {
            get { return _tickColor; }
            set
            {
                if (value != _tickColor)
                {
                    _tickColor = value;


                    Invalidate();
                }
            }
        }

        [Description("Color of ticks for custom tick array 2"),
         DefaultValue(typeof(Color), "80, 80, 80"), Bindable(false), Category("Appearance")]
        public Color TickColor2
        {
            get { return _tickColor2; }
            set
            {
                if (value != _tickColor2)
                {
                    _tickColor2 = value;


                    Invalidate();
                }
            }
        }


        [Bindable(true), Description("Current value"), DefaultValue(0), Category("Data")]
        public int Value
        {
            get { return _value; }
            set
            {
                // The equality test runs before clamping, so assigning the current value does
                // nothing. An out-of-range value is clamped and then stored without a second
                // comparison: with range 0..100 and Value 100, assigning 150 clamps to 100 and
                // repaints. This setter raises no event.
                if (value != _value)
                {
                    if (value < Minimum)
                    {
                        value = Minimum;
                    }

                    if (value > Maximum)
                    {
                        value = Maximum;
                    }


                    _value = value;
                    Invalidate();
                }
            }
        }


        [Bindable(false), Description("Minimum value"), DefaultValue(0), Category("Data")]
        public int Minimum
        {
            get { return _minimum; }
            set
            {
                if (value != _minimum)
                {
                    _minimum = value;
                    Invalidate();
                    // Value is pulled directly into the new range: raising Minimum from 0 to 20
                    // while Value is 10 leaves Value at 20. Scroll is not raised for that move;
                    // only MinimumChanged is.
                    if (_value < _minimum)
                    {
                        _value = _minimum;
                        Invalidate();
                    }

                    if (MinimumChanged != null)
                    {
                        MinimumChanged(this, new EventArgs());
                    }
                }
            }
        }


        [Bindable(false), Description("Maximum value"), DefaultValue(100), Category("Data")]
        public int Maximum
        {
            get { return _maximum; }
            set
            {
                if (value != _maximum)
                {
                    _maximum = value;
                    Invalidate();
                    // Lowering Maximum below Value pulls Value down directly, without Scroll; only
                    // MaximumChanged is raised.
                    if (_value > _maximum)
                    {
                        _value = _maximum;
                        Invalidate();
                    }

                    if (MaximumChanged != null)
                    {
                        MaximumChanged(this, new EventArgs());
                    }
                }
            }
        }

        [Category("Behavior"), DefaultValue(false), Browsable(false), Description("Reserved"), Bindable(false)]
        public bool AutoSize
        {
            get { return _autoSize; }
            set
            {
                // Only stored; a change triggers OnResize and a repaint.
                if (value != _autoSize)
                {
                    _autoSize = value;
                    OnResize(null);
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(CustomTrackBarKeyChangeOption), "UpAndDownArrowKeys"),
         Description("Select the type of key control. Arrow keys, or custom array of keys"), Bindable(false),
         Category("Behavior")]
        public CustomTrackBarKeyChangeOption KeyChangeOption
        {
            // Plain storage with no repaint; OnKeyDown reads it on each key press.
            get { return _keyChangeOption; }
            set { _keyChangeOption = value; }
        }

        [Description("Custom key array for controlling the slider"), Category("Behavior"), Bindable(false),
         DefaultValue(typeof(Keys[]), "")]
        public Keys[] KeyChangeArray
        {
            get { return _keyChangeArray; }
            set { _keyChangeArray = value; }
        }

        [DefaultValue(1),
         Description("The number of positions the slider moves in response to keyboard input (arrow keys)"),
         Category("Behavior"), Bindable(false)]
        public int SmallChange
        {
            // Step for the active arrow-key pair and for each mouse-wheel message.
            get { return _smallChange; }
            set { _smallChange = value; }
        }

        [Description(
             "The number of positions the slider moves in response to keyboard input (PAGE UP and PAGE DOWN)"),
         Bindable(false), DefaultValue(5), Category("Behavior")]
        public int LargeChange
        {
            // Step for PageUp and PageDown.
            get { return _largeChange; }
            set { _largeChange = value; }
        }


        [Category("Behavior"), Bindable(false), DefaultValue(true), Description("Allow mouse wheel changes")]
        public bool AllowMouseWheelChange
        {
            // Read by OnMouseWheel on each wheel message.
            get { return _allowMouseWheelChange; }
            set { _allowMouseWheelChange = value; }
        }



        /// <summary>
        /// Clamps before comparing, so a request that clamps to the current value does nothing:
        /// with Value and Maximum both 100, a wheel-up asking for 101 leaves Value unchanged and
        /// raises no Scroll.
        /// </summary>
        private void ChangeControlValue(int value, bool raiseScroll)
        {
            if (value > Maximum)
            {
                value = Maximum;
            }

            if (value < Minimum)
            {
                value = Minimum;
            }

            if (value != _value)
            {
                _value = value;
                Invalidate();
                // Mouse handlers pass true and keyboard handlers pass false, so only mouse-driven
                // changes raise Scroll.
                if (raiseScroll)
                {
                    if (Scroll != null)
                    {
                        Scroll(this, new EventArgs());
                    }
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // All drawing goes to the renderer and base.OnPaint is not called, so Paint event
            // handlers attached to this control are not invoked.
            _renderer.PaintControl(e, Enabled, SliderBitmap, HighlightedSliderBitmap, DisabledSliderBitmap);
        }


        protected override void OnMouseEnter(EventArgs e)
        {
            // While locked, the base call is skipped, so the MouseEnter event is not raised.
            if (LockedControl)
            {
                return;
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseHover(EventArgs e)
        {
            // While locked, the base call is skipped, so the MouseHover event is not raised.
            if (LockedControl)
            {
                return;
            }

            base.OnMouseHover(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (LockedControl)
            {
                return;
            }

            // Writes the field directly and invalidates, which has the same effect as assigning
            // IsSliderHovered false.
            if (IsSliderHovered)
            {
                _isSliderHovered = false;
                Invalidate();
            }

            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Hover is computed from the slider rectangle at the current Value before the lock
            // check, so the hover state follows the pointer even when the control is locked.
            var sliderRectangle = _renderer.GetSliderRectangle(Value);

            IsSliderHovered = sliderRectangle.Contains(e.Location);

            if (LockedControl)
            {
                return;
            }

            if (IsPreviewing)
            {
                // Adds the offset captured at mouse down. A slider at X 40 with width 10 has
                // centre 44, so a press at X 42 stores offset 2, and a later pointer X of 60 is
                // treated as track pixel 62. Only the axis that matches Orientation is used.
                var pixelPosition = (Orientation == Orientation.Horizontal) ? e.X + _mousePointerXOffset : e.Y + _mousePointerYOffset;
                var trackValue = _renderer.PixelLocationToTrackValue(pixelPosition);
                ChangeControlValue(trackValue, true);
            }

            base.OnMouseMove(e);
        }


        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (LockedControl)
            {
                return;
            }

            // Only the left button starts a drag or jumps the value.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }


            // Both rectangles come from the renderer for the current Value. The slider test runs
            // first, so a press on the slider where it overlaps the track starts a drag instead of
            // a jump.
            var sliderRectangle = _renderer.GetSliderRectangle(Value);

            var trackClickRectangle = _renderer.GetTrackClickRectangle();

            if (sliderRectangle.Contains(e.Location))
            {
                IsPreviewing = true;
                PreviewValue = Value;


                if (IsPreviewing)
                {
                    // The centre is taken as X + Width/2 - 1, which is 44 for width 10 at X 40;
                    // offsets for both axes are stored whatever the orientation.
                    var sliderCenterX = sliderRectangle.X + (sliderRectangle.Width/2) - 1;
                    _mousePointerXOffset = sliderCenterX - e.X;

                    var sliderCenterY = sliderRectangle.Y + (sliderRectangle.Height/2) - 1;
                    _mousePointerYOffset = sliderCenterY - e.Y;
                }
            }

                //Else if the pixel is within the track borders somewhere
            else if (trackClickRectangle.Contains(e.Location))
            {
                // A track click jumps straight to the value under the pointer, with no offset, and
                // raises Scroll.
                var trackValue = (Orientation == Orientation.Horizontal) ? _renderer.PixelLocationToTrackValue(e.X) : _renderer.PixelLocationToTrackValue(e.Y);

                ChangeControlValue(trackValue, true);
            }

            base.OnMouseDown(e);
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (LockedControl)
            {
                return;
            }

            // Only a left-button release ends the drag, so releasing another button mid-drag keeps
            // previewing.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // MouseUp is raised before the drag flag is cleared and the control repainted.
            base.OnMouseUp(e);
            IsPreviewing = false;
        }


        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (LockedControl || !AllowMouseWheelChange)
            {
                return;
            }

            // Each wheel message moves one SmallChange step in the direction of Delta's sign,
            // whatever its size: a Delta of 240 moves as far as 120, and a Delta of zero changes
            // nothing.
            if (e.Delta > 0)
            {
                ChangeControlValue(Value + SmallChange, true);
            }

            if (e.Delta < 0)
            {
                ChangeControlValue(Value - SmallChange, true);
            }

            base.OnMouseWheel(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (LockedControl)
            {
                return;
            }

            if (KeyChangeOption == CustomTrackBarKeyChangeOption.NoKeyChange)
            {
                return;
            }

            // Only one arrow pair is active. With LeftAndRightArrowKeys, Up and Down are ignored,
            // and every other option, Custom included, uses Up and Down.
            if (KeyChangeOption == CustomTrackBarKeyChangeOption.LeftAndRightArrowKeys)
            {
                if (e.KeyCode == Keys.Left)
                {
                    ChangeControlValue(Value - SmallChange, false);
                }

                else if (e.KeyCode == Keys.Right)
                {
                    ChangeControlValue(Value + SmallChange, false);
                }
            }

            else
            {
                if (e.KeyCode == Keys.Up)
                {
                    ChangeControlValue(Value + SmallChange, false);
                }

                else if (e.KeyCode == Keys.Down)
                {
                    ChangeControlValue(Value - SmallChange, false);
                }
            }


            // Page, Home and End keys work under every option except NoKeyChange. With Value 98,
            // LargeChange 5 and Maximum 100, PageUp asks for 103 and ChangeControlValue clamps it
            // to 100.
            if (e.KeyCode == Keys.PageUp)
            {
                ChangeControlValue(Value + LargeChange, false);
            }

            else if (e.KeyCode == Keys.PageDown)
            {
                ChangeControlValue(Value - LargeChange, false);
            }

            else if (e.KeyCode == Keys.Home)
            {
                // Home jumps to Maximum and End jumps to Minimum.
                ChangeControlValue(Maximum, false);
            }
            else if (e.KeyCode == Keys.End)
            {
                ChangeControlValue(Minimum, false);
            }

            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (LockedControl)
            {
                return;
            }

            // While locked or under NoKeyChange, the base call is skipped, so the KeyUp event is
            // not raised; the same early returns in OnKeyDown suppress KeyDown.
            if (KeyChangeOption == CustomTrackBarKeyChangeOption.NoKeyChange)
            {
                return;
            }

            base.OnKeyUp(e);
        }


        /// <summary>
        /// Adds nothing to the base behaviour; repainting on resize comes from the ResizeRedraw
        /// style set in the constructor.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }


        protected override bool IsInputKey(Keys keyData)
        {
            // Reporting these keys as input keys makes Windows Forms deliver them to OnKeyDown
            // instead of using them for focus navigation. keyData includes modifier flags, so
            // Shift+Left or Ctrl+PageUp do not match any case and fall through to the base.
            switch (keyData)
            {
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }
    }
}
