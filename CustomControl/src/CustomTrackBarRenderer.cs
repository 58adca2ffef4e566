/*
 * Paints a custom track bar in a fixed sequence and defines the layout and value-mapping
 * operations that each orientation's renderer must supply. The constructor keeps the owning
 * CustomTrackBar and a private copy of the packaged pointer image. PaintControl reads the bar's
 * tick, hover and value settings. For each layer it asks the subclass for a rectangle, clips the
 * Graphics to it and calls the matching abstract paint method. Layers go track, then tick strips,
 * then slider, so later layers sit on top, and a layer whose rectangle is Rectangle.Empty is
 * skipped.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CustomControl {
  /// <summary>
  /// Abstract class to cover the differences between horizontal and vertical renderer objects.
  /// </summary>
  public abstract class CustomTrackBarRenderer {
    /// <summary>
    /// The bar whose properties drive every paint decision; it is private, so subclasses keep their
    /// own reference to the same object.
    /// </summary>
    private CustomTrackBar _trackBar;
    /// <summary>
    /// Fallback slider image, used whenever the bitmap chosen for the current state is null; it
    /// belongs to this renderer and lives as long as the renderer does.
    /// </summary>
    private Bitmap _default_slider_graphic;

    /// <summary>
    /// The track rectangle - adjusted for tick marks.
    /// </summary>
    public abstract Rectangle GetTrackRectangle();

    /// <summary>
    /// Amount of area on the track we can click (to auto-step).
    /// </summary>
    public abstract Rectangle GetTrackClickRectangle();

    /// <summary>
    /// PaintControl calls this with the clip already set to GetTrackRectangle, so an implementation
    /// can lay out its drawing from the Graphics clip bounds.
    /// </summary>
    public abstract void PaintTrack(Graphics g, int transparency);

    /// <summary>
    /// Rectangle for Tick strip - but not adjusted for tick placement
    /// </summary>
    public abstract Rectangle GetTickRectangle(CustomTrackBar.CustomTrackBarTickPosition position);

    /// <summary>
    /// Short form with no explicit tick set; the horizontal renderer forwards it to the full
    /// overload with a null array and the bar's own tick colour, width and source.
    /// </summary>
    public abstract void PaintTicks(Graphics g, int transparency);

    /// <summary>
    /// Draws one tick set inside the current clip. PaintControl calls it once per set and passes
    /// Range or Custom explicitly, so a Mixed bar is drawn as separate passes; in the horizontal
    /// renderer tick_array is read only for Custom.
    /// </summary>
    public abstract void PaintTicks(Graphics g, int transparency, int[] tick_array, Color tick_color, int tick_width, CustomTrackBar.CustomTrackBarTickSource tick_source);

    public abstract int GetTickPixelOffset(CustomTrackBar.CustomTrackBarTickPosition position);

    /// <summary>
    /// PaintControl passes the bar's current Value; returning Rectangle.Empty suppresses the slider
    /// entirely.
    /// </summary>
    public abstract Rectangle GetSliderRectangle(int sliderValue);

    /// <summary>
    /// transparency is an alpha in 0..255: 255 when enabled or when a disabled bitmap exists, and
    /// 150 otherwise. PaintControl never passes a null slider.
    /// </summary>
    public abstract void PaintSlider(Graphics g, int transparency, Bitmap slider);

    /// <summary>
    /// TrackValueToPixelLocation and PixelLocationToTrackValue map in opposite directions along the
    /// track axis; slider, tick and fill positions in the horizontal renderer all go through them.
    /// </summary>
    public abstract int TrackValueToPixelLocation(int value);

    public abstract int PixelLocationToTrackValue(int pixelValue);

    public abstract int GetTrackAreaSize();

    public abstract int GetTickAreaSize();

    public abstract int GetTotalActiveAreaSize();

    /// <summary>
    /// In the horizontal renderer this centres the total active area vertically; the overload
    /// centres a block of the given height instead.
    /// </summary>
    public abstract int GetStartYPos();

    public abstract int GetStartYPos(int deduction);


    /// <summary>
    /// Just improves readability when setting base
    /// </summary>
    protected CustomTrackBarRenderer(CustomTrackBar trackBar) {
      // Every later paint step reads properties of this bar, so a null one is refused at
      // construction with a plain Exception.
      if (trackBar == null) {
        throw new Exception("Null object passed!");
      }

      _trackBar = trackBar;
      // Copies the resource into a new Bitmap held for the renderer's lifetime; the resource's own
      // copy is released at once.
      using (Bitmap pointer = Properties.Resources.TrackPointer) {
        _default_slider_graphic = new Bitmap(pointer);
      }
    }

    ///<summary>
    /// Paints the control (using the renderer running the show).
    ///</summary>
    public void PaintControl(PaintEventArgs e,
                             bool is_enabled,
                             Bitmap normal_bitmap,
                             Bitmap highlighted_bitmap,
                             Bitmap disabled_bitmap) {
      // Track and ticks draw fully opaque (255) when enabled and at 150 when disabled, so a
      // disabled bar looks faded.
      int transparency;

      if (is_enabled) {
        transparency = 255;
      } else {
        transparency = 150;
      }

      Rectangle r;

      r = this.GetTrackRectangle();
      // Rectangle.Empty from a subclass means there is no track to draw. Each SetClip is paired
      // with ResetClip, so the next layer is not confined to this one's area.
      if (r != Rectangle.Empty) {
        e.Graphics.SetClip(r);

        PaintTrack(e.Graphics, transparency);

        e.Graphics.ResetClip();
      }

      // Tick strips are painted only for the Ticks tick type. TopLeft and BottomRight each get
      // their own strip, and Both paints the two in turn with identical logic.
      if (_trackBar.TickType == CustomTrackBar.CustomTrackBarTickType.Ticks) {
        if (_trackBar.TickPosition == CustomTrackBar.CustomTrackBarTickPosition.TopLeft ||
            _trackBar.TickPosition == CustomTrackBar.CustomTrackBarTickPosition.Both) {
          Rectangle tmp = this.GetTickRectangle(CustomTrackBar.CustomTrackBarTickPosition.TopLeft);
          if (tmp != Rectangle.Empty) {
            e.Graphics.SetClip(tmp);

            // Range and Mixed sources draw the evenly spaced range ticks first, so the custom
            // ticks of a Mixed bar are painted over them; a Range source gets only this pass.
            if (_trackBar.TickSource == CustomTrackBar.CustomTrackBarTickSource.Mixed ||
                _trackBar.TickSource == CustomTrackBar.CustomTrackBarTickSource.Range) {
              PaintTicks(e.Graphics,
                         transparency,
                         _trackBar.CustomTickArray,
                         _trackBar.TickColor,
                         _trackBar.TickWidth,
                         CustomTrackBar.CustomTrackBarTickSource.Range);
            }

            // Custom and Mixed draw both custom arrays, each with its own colour and width.
            // DrawCustomArray2First decides which array ends up underneath, since the second call
            // paints over the first where ticks overlap.
            if (_trackBar.TickSource == CustomTrackBar.CustomTrackBarTickSource.Mixed ||
                _trackBar.TickSource == CustomTrackBar.CustomTrackBarTickSource.Custom) {
              if (_trackBar.DrawCustomArray2First == true) {
                PaintTicks(e.Graphics,
                           transparency,
                           _trackBar.CustomTickArray2,
                           _trackBar.TickColor2,
                           _trackBar.TickWidth2,
                           CustomTrackBar.CustomTrackBarTickSource.Custom);
                PaintTicks(e.Graphics,
                           transparency,
                           _trackBar.CustomTickArray,
                           _trackBar.TickColor,
                           _trackBar.TickWidth,
                           CustomTrackBar.CustomTrackBarTickSource.Custom);
              } else {
                PaintTicks(e.Graphics,
                           transparency,
                           _trackBar.CustomTickArray,
                           _trackBar.TickColor,
                           _trackBar.TickWidth,
                           CustomTrackBar.CustomTrackBarTickSource.Custom);
                PaintTicks(e.Graphics,
                           transparency,
                           _trackBar.CustomTickArray2,
                           _trackBar.TickColor2,
                           _trackBar.TickWidth2,
                           CustomTrackBar.CustomTrackBarTickSource.Custom);
              }
            } else if (_trackBar.TickSource != CustomTrackBar.CustomTrackBarTickSource.Range) {
              // Reached for sources other than Mixed, Custom and Range, such as Number; the bar's
              // own source is passed so the renderer derives the positions itself.
              PaintTicks(e.Graphics,
                         transparency,
                         _trackBar.CustomTickArray,
                         _trackBar.TickColor,
                         _trackBar.TickWidth,
                         _trackBar.TickSource);
            }

            e.Graphics.ResetClip();
          }
        }

        // Bottom/right strip: the same three-way source handling as the top strip, clipped to the
        // BottomRight rectangle.
        if (_trackBar.TickPosition == CustomTrackBar.CustomTrackBarTickPosition.BottomRight ||
            _trackBar.TickPosition == CustomTrackBar.CustomTrackBarTickPosition.Both) {
          Rectangle tmp = this.GetTickRectangle(CustomTrackBar.CustomTrackBarTickPosition.BottomRight);
          if (tmp != Rectangle.Empty) {
            e.Graphics.SetClip(tmp);

            if (_trackBar.TickSource == CustomTrackBar.CustomTrackBarTickSource.Mixed ||
                _trackBar.TickSource == CustomTrackBar.CustomTrackBarTickSource.Range) {
              PaintTicks(e.Graphics,
                         transparency,
                         _trackBar.CustomTickArray,
                         _trackBar.TickColor,
                         _trackBar.TickWidth,
                         CustomTrackBar.CustomTrackBarTickSource.Range);
            }

            if (_trackBar.TickSource == CustomTrackBar.CustomTrackBarTickSource.Mixed ||
                _trackBar.TickSource == CustomTrackBar.CustomTrackBarTickSource.Custom) {
              if (_trackBar.DrawCustomArray2First == true) {
                PaintTicks(e.Graphics,
                           transparency,
                           _trackBar.CustomTickArray2,
                           _trackBar.TickColor2,
                           _trackBar.TickWidth2,
                           CustomTrackBar.CustomTrackBarTickSource.Custom);
                PaintTicks(e.Graphics,
                           transparency,
                           _trackBar.CustomTickArray,
                           _trackBar.TickColor,
                           _trackBar.TickWidth,
                           CustomTrackBar.CustomTrackBarTickSource.Custom);
              } else {
                PaintTicks(e.Graphics,
                           transparency,
                           _trackBar.CustomTickArray,
                           _trackBar.TickColor,
                           _trackBar.TickWidth,
                           CustomTrackBar.CustomTrackBarTickSource.Custom);
                PaintTicks(e.Graphics,
                           transparency,
                           _trackBar.CustomTickArray2,
                           _trackBar.TickColor2,
                           _trackBar.TickWidth2,
                           CustomTrackBar.CustomTrackBarTickSource.Custom);
              }
            } else if (_trackBar.TickSource != CustomTrackBar.CustomTrackBarTickSource.Range) {
              PaintTicks(e.Graphics,
                         transparency,
                         _trackBar.CustomTickArray,
                         _trackBar.TickColor,
                         _trackBar.TickWidth,
                         _trackBar.TickSource);
            }

            e.Graphics.ResetClip();
          }
        }
      }

      // With a disabled bitmap supplied, the slider is drawn fully opaque while track and ticks
      // stay at 150. Without one, the default graphic is used below and keeps alpha 150.
      if (!is_enabled && disabled_bitmap != null) {
        transparency = 255;
      }

      r = GetSliderRectangle(_trackBar.Value);
      if (r != Rectangle.Empty) {
        Bitmap bmp;

        if (is_enabled) {
          // The highlighted image is chosen only when HighlightWhenHovered is set and the pointer
          // is over the slider or a preview is in progress.
          bmp = (_trackBar.IsSliderHovered || _trackBar.IsPreviewing) && _trackBar.HighlightWhenHovered ? highlighted_bitmap : normal_bitmap;
        } else {
          bmp = disabled_bitmap;
        }

        // Any missing state bitmap, whether normal, highlighted or disabled, falls back to the
        // pointer copy made in the constructor.
        if (bmp == null) {
          bmp = _default_slider_graphic;
        }

        // Clip to the slider rectangle; the horizontal renderer stretches the bitmap to the clip
        // bounds, so this rectangle's size sets the drawn size.
        e.Graphics.SetClip(r);

        PaintSlider(e.Graphics, transparency, bmp);

        e.Graphics.ResetClip();
      }
    }

  } // end of class

} // end of namespace
