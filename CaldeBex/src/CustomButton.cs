using System;
using System.Windows.Forms;

class CustomButton : Button
{
    // avoid multiple focus and therefore Enter handling of
    // Enter over checkboxes and buttons (both need focus)
    protected override Boolean IsInputKey(Keys keyData)
    {
        // Every key, including Tab and arrows, skips dialog processing and reaches this button's
        // key events.
        return true;
    }
}
