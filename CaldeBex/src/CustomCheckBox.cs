using System;
using System.Windows.Forms;

class CustomCheckBox : CheckBox
{
    // avoid multiple focus and therefore Enter handling of
    // Enter over checkboxes and buttons (both need focus)
    protected override Boolean IsInputKey(Keys keyData)
    {
        // Tab and arrows also skip dialog processing, so focus moves only by code or mouse.
        return true;
    }
}
