/*
 * Answers every layout query for a vertical bar with Rectangle.Empty or 0, and every paint call
 * draws nothing. Because the base PaintControl skips each layer whose rectangle is empty, a bar
 * using this renderer paints no track, ticks or slider.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CustomControl {
  /// <summary>
  /// Renderer object for vertical track bars.
  /// </summary>
  public class VerticalCustomTrackBarRenderer : CustomTrackBarRenderer {
    private CustomTrackBar _trackBar;

    /// <summary>
    /// Just improves readability when setting base
    /// </summary>
    public VerticalCustomTrackBarRenderer(CustomTrackBar trackBar) : base(trackBar) {
      if (trackBar == null) {
        throw new Exception("Null object passed!");
      }

      _trackBar = trackBar;
    }

    /// <summary>
    /// An empty track rectangle makes PaintControl skip the track layer, so PaintTrack is never
    /// reached from there.
    /// </summary>
    public override Rectangle GetTrackRectangle() {
      return Rectangle.Empty;
    }

    public override void PaintTrack(Graphics g, int transparency) {
      // no op
    }

    /// <summary>
    /// Empty for every position, so PaintControl never clips to or paints a tick strip.
    /// </summary>
    public override Rectangle GetTickRectangle(CustomTrackBar.CustomTrackBarTickPosition position) {
      return Rectangle.Empty;
    }

    public override void PaintTicks(Graphics g, int transparency) {
      // no op
    }

    public override void PaintTicks(Graphics g, int transparency, int[] tick_array, Color tick_color, int tick_width, CustomTrackBar.CustomTrackBarTickSource tick_source) {
      // no op
    }

    public override void PaintSlider(Graphics g, int transparency, Bitmap slider) {
      // no op
    }

    /// <summary>
    /// An empty slider rectangle makes PaintControl skip the slider, whatever bitmap was chosen.
    /// </summary>
    public override Rectangle GetSliderRectangle(int sliderValue) {
      return Rectangle.Empty;
    }

    /// <summary>
    /// An empty rectangle contains no point, so no position falls inside the click area.
    /// </summary>
    public override Rectangle GetTrackClickRectangle() {
      return Rectangle.Empty;
    }

    public override int GetTrackAreaSize() {
      return 0;
    }

    public override int GetTickAreaSize() {
      return 0;
    }

    public override int GetTotalActiveAreaSize() {
      return 0;
    }

    public override int GetStartYPos() {
      return 0;
    }

    public override int GetStartYPos(int deduction) {
      return 0;
    }

    public override int GetTickPixelOffset(CustomTrackBar.CustomTrackBarTickPosition position) {
      return 0;
    }


    /// <summary>
    /// Both mappings return 0 for any input, so every value maps to pixel 0 and every pixel to
    /// value 0, whatever Minimum and Maximum are.
    /// </summary>
    public override int TrackValueToPixelLocation(int value) {
      return 0;
    }

    public override int PixelLocationToTrackValue(int pixelValue) {
      return 0;
    }



  } // end of class

} // end of namespace
