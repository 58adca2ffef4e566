using System;
using System.Windows.Forms;

class CustomTrackBar : TrackBar
{
    // avoid multiple focus and therefore handling of
    // cursors
    protected override Boolean IsInputKey(Keys keyData)
    {
        // Arrows go through dialog processing to the form, so they never move the slider value.
        return false;
    }
}
