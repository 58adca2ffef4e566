/*
 * Plain data holder pairing a label, a button and a control with a size, a state flag and three
 * stored positions.
 */
using System.Windows.Forms;

class CollapseManagerEntry
{
    public CollapseManagerEntry(){
    }
    public Label m_label;
    public Button m_button;
    public Control m_group;
    public uint m_size;
    public bool m_state;
    public uint m_originalFramePosition;
    public uint m_originalButtonPosition;
    public uint m_originalLabelPosition;
}
