using System;
using System.Windows.Forms;

class CustomRadioButton : RadioButton
{
    // avoid multiple focus and therefore Enter handling of
    // Enter over checkboxes and buttons (both need focus)
    protected override Boolean IsInputKey(Keys keyData)
    {
        // Arrows no longer move between grouped radio buttons; this control receives them instead.
        return true;
    }
}
