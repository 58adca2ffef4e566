/*
 * Lays out and paints a horizontal track bar: a slider row holding a thin centred track, with
 * optional tick strips above, below or on both sides, the whole stack centred vertically in the
 * control. GetTotalActiveAreaSize gives the stack's height and GetStartYPos its top. The track,
 * tick-strip, slider and click rectangles are all derived from that offset.
 * TrackValueToPixelLocation maps values linearly across the width, leaving half a slider width at
 * each end, and PixelLocationToTrackValue maps back. The paint methods draw relative to
 * g.ClipBounds and so depend on the clip that the base class's PaintControl sets.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CustomControl {
  /// <summary>
  /// Renderer object for horizontal track bars.
  /// </summary>
  public class HorizontalCustomTrackBarRenderer : CustomTrackBarRenderer {
    private const int _track_border = 0;

    /// <summary>
    /// Same bar as the base class's private field, kept here because that field is not accessible
    /// to subclasses.
    /// </summary>
    private CustomTrackBar _trackBar;

    /// <summary>
    /// Just improves readability when setting base
    /// </summary>
    public HorizontalCustomTrackBarRenderer(CustomTrackBar trackBar) : base(trackBar) {
      if (trackBar == null) {
        throw new Exception("Null object passed!");
      }

      _trackBar = trackBar;
    }

    /// <summary>
    /// The track rectangle.
    /// This is the borderless physical gutter.
    /// </summary>
    public override Rectangle GetTrackRectangle() {
      // Example with Height 40, slider 20 high, TickHeight 5, TickSpacing 3, TrackThickness 4 and
      // TopLeft: active area 28, start 6, start_y = 6 + (20 - 4) / 2 = 14. The track sits at Y =
      // 14 + 5 + 3 = 22, centred in the slider row 14..34.
      int the_track_area_size = GetTrackAreaSize();
      int start_y = GetStartYPos() + (the_track_area_size - _trackBar.TrackThickness) / 2;

      if (_trackBar.TickType == CustomTrackBar.CustomTrackBarTickType.Ticks) {
        int the_tick_area = GetTickAreaSize();

        // Both is laid out like TopLeft because the slider row comes after the top strip; the
        // active area already counts the second strip, which keeps the stack centred.
        switch (_trackBar.TickPosition) {

          case CustomTrackBar.CustomTrackBarTickPosition.TopLeft:
          case CustomTrackBar.CustomTrackBarTickPosition.Both:
            return new Rectangle(0, start_y + the_tick_area + _trackBar.TickSpacing, _trackBar.Width, _trackBar.TrackThickness);

          case CustomTrackBar.CustomTrackBarTickPosition.BottomRight:
            return new Rectangle(0, start_y, _trackBar.Width, _trackBar.TrackThickness);
        }
      }

      // Without ticks, or for a position the switch does not handle, the track is centred in the
      // full control height.
      return new Rectangle(0, (_trackBar.Height - _trackBar.TrackThickness) / 2, _trackBar.Width, _trackBar.TrackThickness);
    }

    ///<summary>
    /// Paint the track bar rectangle.
    ///</summary>
    public override void PaintTrack(Graphics g, int transparency) {

      #region Track Border

      // Everything below is drawn relative to g.ClipBounds, which PaintControl has set to
      // GetTrackRectangle, so the track's size comes from the clip.
      Color border_color = _trackBar.TrackBorderColor;
      Color border_color_highlight = ControlPaint.Light(_trackBar.TrackBorderColor, 1.5f);
      Color border_color_shadow = ControlPaint.Light(_trackBar.TrackBorderColor, 1.1f);

      // draw border
      using (Brush border_brush = new SolidBrush(border_color)) {
        // Dark outline: a top line inset one pixel at each end, plus one-pixel columns at the left
        // and right edges covering the upper half.
        using (Pen border_pen = new Pen(border_brush)) {
          g.DrawLine(border_pen,
                          g.ClipBounds.X + 1,
                          g.ClipBounds.Y,
                          g.ClipBounds.X + g.ClipBounds.Width - 2,
                          g.ClipBounds.Y);
          g.FillRectangle(border_brush,
                         g.ClipBounds.X,
                         g.ClipBounds.Y + 1,
                         1,
                         g.ClipBounds.Height / 2);
          g.FillRectangle(border_brush,
                         g.ClipBounds.X + g.ClipBounds.Width - 1,
                         g.ClipBounds.Y + 1,
                         1,
                         g.ClipBounds.Height / 2);
        }
      }

      // draw highlight
      using (Brush highlight_brush = new SolidBrush(border_color_highlight)) {
        using (Pen highlight_pen = new Pen(highlight_brush)) {
          // Lighter line directly under the top border, giving the track a raised edge.
          g.DrawLine(highlight_pen,
                          g.ClipBounds.X + 1,
                          g.ClipBounds.Y + 1,
                          g.ClipBounds.X + g.ClipBounds.Width - 2,
                          g.ClipBounds.Y + 1);
        }
      }

      // draw shadow
      using (Brush shadow_brush = new SolidBrush(border_color_shadow)) {
        using (Pen shadow_pen = new Pen(shadow_brush)) {
          // Bottom line and the lower halves of the side columns. With thickness 8 the upper
          // columns cover rows 1..4 and these cover rows 4..6, so row 4 ends up in the shadow
          // colour, which is drawn later.
          g.DrawLine(shadow_pen,
                          g.ClipBounds.X + 1,
                          g.ClipBounds.Y + g.ClipBounds.Height - 1,
                          g.ClipBounds.X + g.ClipBounds.Width - 2,
                          g.ClipBounds.Y + g.ClipBounds.Height - 1);
          g.FillRectangle(shadow_brush,
                      g.ClipBounds.X,
                      g.ClipBounds.Y + g.ClipBounds.Height - g.ClipBounds.Height / 2,
                      1,
                      g.ClipBounds.Height / 2 - 1);
          g.FillRectangle(shadow_brush,
                         g.ClipBounds.X + g.ClipBounds.Width - 1,
                         g.ClipBounds.Y + g.ClipBounds.Height - g.ClipBounds.Height / 2,
                         1,
                         g.ClipBounds.Height / 2 - 1);
        }
      }

      // paint the trackbar's background
      using (Brush track_background = new SolidBrush(_trackBar.TrackBackgroundColor)) {
        // Interior: one pixel in from each side, two from the top (border plus highlight) and one
        // from the bottom shadow line.
        g.FillRectangle(track_background,
          g.ClipBounds.X + 1,
          g.ClipBounds.Y + 2,
          g.ClipBounds.Width - 2,
          g.ClipBounds.Height - 3);


        if (_trackBar.TrackStyle != CustomTrackBar.CustomTrackBarTrackFill.None) {
          int pixel_from = 0;
          int pixel_to = 0;

          // Only r.Width is used here, for the right end of a FromMax fill; pixel positions are
          // relative to the track's left edge.
          Rectangle r = GetTrackRectangle();

          // FromMin fills from just inside the left border to the slider centre, and FromMax from
          // the slider centre to just inside the right border. Any other style leaves both ends at
          // 0, so nothing is filled.
          if (_trackBar.TrackStyle == CustomTrackBar.CustomTrackBarTrackFill.FromMin) {
            pixel_from = 1;
            pixel_to = TrackValueToPixelLocation(_trackBar.Value);
          } else if (_trackBar.TrackStyle == CustomTrackBar.CustomTrackBarTrackFill.FromMax) {
            pixel_from = TrackValueToPixelLocation(_trackBar.Value);
            pixel_to = r.Width - 2;
          }

          // draw highlight area
          if (pixel_from != pixel_to) {
            // Equal ends mean a zero-width fill and drawing is skipped; the fill uses the same
            // vertical inset as the background.
            using (Brush fill_brush = new SolidBrush(_trackBar.TrackFillColor)) {
              g.FillRectangle(fill_brush,
                              g.ClipBounds.X + pixel_from,
                              g.ClipBounds.Y + 2,
                              pixel_to - pixel_from,
                              g.ClipBounds.Height - 3);
            }
          }
        }
      }



      #endregion
    }

    ///<summary>
    /// Rectangle for Tick strip - but not adjusted for tick placement.
    /// This is the tick gutter.
    ///</summary>
    public override Rectangle GetTickRectangle(CustomTrackBar.CustomTrackBarTickPosition position) {
      // The strip spans the slider-centre range of the track, widened by half a tick at each side
      // so the end ticks fit. For example, Width 200, slider width 10 and TickWidth 3 give X = 5 -
      // 1 = 4 and width 193.
      int the_tick_area = GetTickAreaSize();
      int start_y = GetStartYPos();
      int slider_width_x = _trackBar.Width;
      int slider_start_x = 0;

      Rectangle r;

      slider_width_x -= _trackBar.SliderButtonSize.Width;
      slider_start_x = _trackBar.SliderButtonSize.Width / 2;

      int half_tick = _trackBar.TickWidth / 2;

      if (_trackBar.TickType == CustomTrackBar.CustomTrackBarTickType.Ticks) {
        switch (position) {
          case CustomTrackBar.CustomTrackBarTickPosition.TopLeft:
          case CustomTrackBar.CustomTrackBarTickPosition.Both:

            // The top strip starts at the top of the centred stack; Both also lands here when the
            // top strip is requested.
            r = new Rectangle(slider_start_x - half_tick, start_y, slider_width_x + _trackBar.TickWidth, the_tick_area);
            return r;

          case CustomTrackBar.CustomTrackBarTickPosition.BottomRight:

            // The bottom strip is placed from the bottom edge: with Height 40 and start_y 6
            // (BottomRight, with the other sizes as in GetTrackRectangle) it begins at 40 - 6 - 5
            // - 1 = 28.
            r = new Rectangle(
                      slider_start_x - half_tick,
                      _trackBar.Height - start_y - the_tick_area - 1,
                      slider_width_x + _trackBar.TickWidth,
                      the_tick_area);

            return r;

        }
      }

      // Empty when ticks are off or the position is not handled, which makes PaintControl skip the
      // strip and GetTickPixelOffset return 0.
      return Rectangle.Empty;
    }

    /// <summary>
    /// With a null array, a Custom source draws nothing, because the full overload returns when no
    /// custom values are given.
    /// </summary>
    public override void PaintTicks(Graphics g, int transparency) {
      PaintTicks(g, transparency, null, _trackBar.TickColor, _trackBar.TickWidth, _trackBar.TickSource);
    }

    public override int GetTickPixelOffset(CustomTrackBar.CustomTrackBarTickPosition position) {
      // Top edge of the requested strip, or 0 when GetTickRectangle returns Empty.
      Rectangle r = GetTickRectangle(position);
      return r.Y;
    }

    public override void PaintTicks(Graphics g, int transparency, int[] tick_array, Color tick_color, int tick_width, CustomTrackBar.CustomTrackBarTickSource tick_source) {
      // paint the ticks
      int pixel_loc = TrackValueToPixelLocation(_trackBar.Minimum);

      int num_ticks = 0;   // number of ticks to draw.

      double delta = 1;     // # of pixels between each tick.

      bool drew_max = false;    // If we have specified custom ticks, then do not automatically add the maximum tick.

      // Range example: Min 0, Max 10 and TickFrequency 5 give ceil(10 / 5) + 1 = 3 ticks, at 0, 5
      // and 10. The count never drops below 2, so there is always a start and an end tick.
      if (tick_source == CustomTrackBar.CustomTrackBarTickSource.Range) {
        num_ticks = (int)Math.Ceiling(((double)_trackBar.Maximum - (double)_trackBar.Minimum) / (double)(_trackBar.TickFrequency)) + 1;
        if (num_ticks <= 2) num_ticks = 2;
      } else if (tick_source == CustomTrackBar.CustomTrackBarTickSource.Number) {
        // Number ticks are spread evenly across TickFieldWidth: 5 ticks over 100 pixels gives
        // delta 25, placing them at offsets 0, 25, 50, 75 and 100 from pixel_loc.
        num_ticks = _trackBar.NumTicks;
        if (num_ticks <= 2) num_ticks = 2;

        delta = (double)(_trackBar.TickFieldWidth) / (double)(num_ticks - 1);
      } else if (tick_source == CustomTrackBar.CustomTrackBarTickSource.Custom) {
        // Custom ticks come from the supplied array; a null or empty array draws nothing.
        if (tick_array != null) {
          num_ticks = tick_array.Length;
        }

        if (num_ticks == 0) {
          return;
        }
      } else {
        // Any other source, including Mixed, is not drawn here; PaintControl splits Mixed into
        // separate Range and Custom passes before calling.
        return;
      }

      // More than 50000 ticks draws none at all.
      if (num_ticks > 50000) {
        return;
      }

      // The tick colour takes its alpha from transparency, so a disabled bar gets faded ticks.
      Color clr = Color.FromArgb(transparency, tick_color);

      // Shifts the minimum's pixel left by half a tick so Number ticks are centred on their
      // positions; Range and Custom ticks compute their own centres and do not use pixel_loc.
      pixel_loc -= tick_width / 2;

      int tick_height = _trackBar.TickHeight;

      // Slot the tick for the start.
      Rectangle tick_rect;
      // Every tick is TickHeight tall and starts at the clip's top edge; its X is the tick centre
      // minus half the tick width.
      for (int i = 0; i < num_ticks; ++i) {
        if (tick_source == CustomTrackBar.CustomTrackBarTickSource.Range) {
          // Range ticks sit at Min + i * TickFrequency. With Max 10 and TickFrequency 3 there are
          // 5 ticks; the fifth, value 12, lies past the end, and TrackValueToPixelLocation clamps
          // it to the last track pixel.
          tick_rect = new Rectangle(
                                TrackValueToPixelLocation((i * _trackBar.TickFrequency) + _trackBar.Minimum) - (tick_width / 2),
                                (int)g.ClipBounds.Y,
                                tick_width,
                                tick_height);
        } else if (tick_source == CustomTrackBar.CustomTrackBarTickSource.Number) {
          tick_rect = new Rectangle(
                                pixel_loc + (int)(i * delta),
                                (int)g.ClipBounds.Y,
                                tick_width,
                                tick_height);
        } else {
          tick_rect = new Rectangle(
                                TrackValueToPixelLocation(tick_array[i]) - (tick_width / 2),
                                (int)g.ClipBounds.Y,
                                tick_width,
                                tick_height);
        }

        using (Brush tick_brush = new SolidBrush(clr)) {
          g.FillRectangle(tick_brush, tick_rect);
        }

        // Maps the tick centre back to a value. Reaching Maximum marks the end as drawn and stops
        // Range and Number ticks, while every Custom tick is drawn regardless.
        if (PixelLocationToTrackValue(tick_rect.X + (tick_width / 2)) >= _trackBar.Maximum) {
          drew_max = true;

          if (tick_source != CustomTrackBar.CustomTrackBarTickSource.Custom) {
            break;
          }
        }
      }

      // Slot the tick for the end.
      if (tick_source != CustomTrackBar.CustomTrackBarTickSource.Custom) {
        // If no Range or Number tick reached Maximum, one more is added at the end: at Maximum's
        // pixel for Range, and at the clip's right edge for Number.
        if (drew_max == false) {
          if (num_ticks > 1) {
            if (tick_source == CustomTrackBar.CustomTrackBarTickSource.Range) {
              tick_rect = new Rectangle(
                                    TrackValueToPixelLocation(_trackBar.Maximum) - (tick_width / 2),
                                    (int)g.ClipBounds.Y,
                                    tick_width,
                                    tick_height);
            } else {
              tick_rect = new Rectangle(
                                    (int)g.ClipBounds.Width + (int)g.ClipBounds.X - (tick_width / 2),
                                    (int)g.ClipBounds.Y,
                                    tick_width,
                                    tick_height);
            }

            using (Brush tick_brush = new SolidBrush(clr)) {
              g.FillRectangle(tick_brush, tick_rect);
            }
          }
        }
      }
    }

    /// <summary>
    /// Paints the slider-pointer.
    /// </summary>
    public override void PaintSlider(Graphics g, int transparency, Bitmap slider) {

      // Nothing is drawn for a null bitmap.
      if (slider == null) return;

      ImageAttributes att = new ImageAttributes();
      ColorMap map = new ColorMap();
      ColorMap[] map_array;
      float alpha_val;

      // Map pure black to a full transparent color.
      map.OldColor = Color.FromArgb(255, 0, 0, 0);
      // Opaque pure black in the slider image is remapped to fully transparent, so black pixels
      // act as a mask and the track shows through them.
      map.NewColor = Color.FromArgb(0, 0, 0, 0);
      map_array = new ColorMap[] { map };

      // Apply the remapping for drawing bitmap.
      att.SetRemapTable(map_array, ColorAdjustType.Bitmap);

      // Establish the alpha value
      alpha_val = (float)transparency / 255.0f;

      // Draw the slider graphic.
      float[][] cm;
      ColorMatrix colorMatrix;

      // Identity colour matrix except for the alpha row, which scales each pixel's alpha by
      // transparency / 255: 150 gives about 0.59, and 255 leaves alpha unchanged.
      cm = new float[][] {
        new float[] {1,0,0,0,0},
        new float[] {0,1,0,0,0},
        new float[] {0,0,1,0,0},
        new float[] {0,0,0,alpha_val,0},
        new float[] {0,0,0,0,1}};

      colorMatrix = new ColorMatrix(cm);

      att.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

      // The whole source bitmap is stretched into the clip bounds, which PaintControl set to
      // GetSliderRectangle, so the drawn size is SliderButtonSize rather than the image's own
      // size.
      g.DrawImage(
            slider,
            new Rectangle(
                        (int)g.ClipBounds.Left,
                        (int)g.ClipBounds.Top,
                        (int)g.ClipBounds.Width,
                        (int)g.ClipBounds.Height),
            0f,
            0f,
            slider.Width,
            slider.Height,
            GraphicsUnit.Pixel,
            att);
      att.Dispose();
    }

    ///<summary>
    /// Rectangle for the slider portion (the button)
    ///</summary>
    public override Rectangle GetSliderRectangle(int sliderValue) {
      // The slider is centred on the value's pixel; with width 11 and pixel 50, the left edge is
      // (int)44.5 = 44.
      int pixel_loc = TrackValueToPixelLocation(sliderValue);

      double real_x = pixel_loc - ((double)_trackBar.SliderButtonSize.Width / 2);
      int adjusted_x = (int)real_x;
      int start_y = GetStartYPos();

      // Vertical placement follows GetTrackRectangle: below the top strip for TopLeft and Both, at
      // the stack's top for BottomRight, and otherwise centred in the control.
      if (_trackBar.TickType == CustomTrackBar.CustomTrackBarTickType.Ticks) {
        int the_tick_area = GetTickAreaSize();
        switch (_trackBar.TickPosition) {
          case CustomTrackBar.CustomTrackBarTickPosition.TopLeft:
          case CustomTrackBar.CustomTrackBarTickPosition.Both:
            return new Rectangle(
                            adjusted_x,
                            start_y + the_tick_area + _trackBar.TickSpacing,
                            _trackBar.SliderButtonSize.Width,
                            _trackBar.SliderButtonSize.Height);

          case CustomTrackBar.CustomTrackBarTickPosition.BottomRight:
            return new Rectangle(
                            adjusted_x,
                            start_y,
                            _trackBar.SliderButtonSize.Width,
                            _trackBar.SliderButtonSize.Height);
        }
      }

      return new Rectangle(adjusted_x,
                        (_trackBar.Height - _trackBar.SliderButtonSize.Height) / 2,
                        _trackBar.SliderButtonSize.Width,
                        _trackBar.SliderButtonSize.Height);

    }

    /// <summary>
    /// The clickable band is the slider's row, with the same Y and height as GetSliderRectangle,
    /// inset two pixels from each side of the control.
    /// </summary>
    public override Rectangle GetTrackClickRectangle() {
      int the_track_area_size = GetTrackAreaSize();
      int start_y = GetStartYPos();

      if (_trackBar.TickType == CustomTrackBar.CustomTrackBarTickType.Ticks) {

        int the_tick_area = GetTickAreaSize();

        switch (_trackBar.TickPosition) {

          case CustomTrackBar.CustomTrackBarTickPosition.TopLeft:
          case CustomTrackBar.CustomTrackBarTickPosition.Both:
            return new Rectangle(2, start_y + the_tick_area + _trackBar.TickSpacing, _trackBar.Width - 4, the_track_area_size);
          case CustomTrackBar.CustomTrackBarTickPosition.BottomRight:
            return new Rectangle(2, start_y, _trackBar.Width - 4, the_track_area_size);
        }
      }

      return new Rectangle(2, (_trackBar.Height - the_track_area_size) / 2, _trackBar.Width - 4, the_track_area_size);
    }

    /// <summary>
    /// The track's row is as tall as the slider button; the drawn track is TrackThickness high and
    /// centred within it.
    /// </summary>
    public override int GetTrackAreaSize() {
      return _trackBar.SliderButtonSize.Height;
    }

    public override int GetTickAreaSize() {
      return _trackBar.TickHeight;
    }

    /// <summary>
    /// Stack height is the slider row plus spacing and a strip for each tick side. Slider 20,
    /// TickSpacing 3 and TickHeight 5 give 20 without ticks, 28 with one side and 36 with Both.
    /// </summary>
    public override int GetTotalActiveAreaSize() {
      int active_area = _trackBar.SliderButtonSize.Height;

      if (_trackBar.TickType == CustomTrackBar.CustomTrackBarTickType.Ticks) {
        active_area += _trackBar.TickSpacing + _trackBar.TickHeight;

        if (_trackBar.TickPosition == CustomTrackBar.CustomTrackBarTickPosition.Both) {
          active_area += _trackBar.TickSpacing + _trackBar.TickHeight;
        }
      }

      return active_area;
    }

    public override int GetStartYPos() {
      return GetStartYPos(GetTotalActiveAreaSize());
    }

    /// <summary>
    /// Top of a block of the given height centred in the control, using integer division: Height 40
    /// and deduction 28 give 6. A control shorter than the block gives a negative start.
    /// </summary>
    public override int GetStartYPos(int deduction) {
      return (_trackBar.Height - deduction) / 2;
    }


    // methods for determining location on the track bar
    public override int TrackValueToPixelLocation(int value) {

      // The usable span is the track width minus one, less one slider width, so the slider stays
      // fully inside at both ends. With Width 200, slider width 10 and range 0..100, the ratio is
      // 189 / 100 = 1.89: value 0 maps to 5, 100 to 194, and 40 to round(75.6 + 5) = 81.
      Rectangle r = GetTrackRectangle();
      int loc_width = r.Width - 1;

      // determine spacing
      int range = _trackBar.Maximum - _trackBar.Minimum;
      int adjusted_width = loc_width - _trackBar.SliderButtonSize.Width;
      int adjusted_val = value - _trackBar.Minimum;

      double offset = (double)(_trackBar.SliderButtonSize.Width) / 2.0;
      double ratio = (double)adjusted_width / (double)range;
      double result = ratio * (double)adjusted_val;

      result += offset;

      int i = (int)(Math.Round(result));
      // Clamped to 0..loc_width, so values outside Minimum..Maximum pin to the track ends.
      if (i < 0) i = 0;
      if (i > loc_width) i = loc_width;

      return i;
    }

    public override int PixelLocationToTrackValue(int pixel_value) {

      // The half-slider offset is removed, truncated to whole pixels. The pixel is then scaled by
      // range / usable width, rounded and shifted by Minimum. With the example above, pixel 81
      // gives (81 - 5) * 100 / 189 = 40.2, so the value is 40.
      Rectangle r = GetTrackRectangle();
      int loc_width = r.Width - 1;

      // determine spacing
      int range = _trackBar.Maximum - _trackBar.Minimum;
      int adjusted_width = loc_width - _trackBar.SliderButtonSize.Width;

      double offset = (double)(_trackBar.SliderButtonSize.Width) / 2.0;
      pixel_value -= (int)offset;

      double ratio = (double)range / (double)adjusted_width;
      double result = ratio * pixel_value;
      int i = (int)Math.Round(result);
      i += _trackBar.Minimum;

      // Clamped to Minimum..Maximum, so pixels in the end margins map to the limits.
      if (i < _trackBar.Minimum) i = _trackBar.Minimum;
      if (i > _trackBar.Maximum) i = _trackBar.Maximum;

      return i;
    }


  } // end of class

} // end of namespace
