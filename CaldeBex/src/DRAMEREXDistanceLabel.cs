using System.Windows.Forms;

/// <summary>
/// Each entry pairs a text label with its tick mark on the image.
/// </summary>
class DRAMEREXDistanceLabel // These are the labels on the image
{
    public Label m_labelString;
    public Label m_tickMark;
    /// <summary>
    /// Two distance indices identify the height source.
    /// </summary>
    public int m_distance1;// which distance to get height from
    public int m_distance2;//  which distance to get height from
    public int m_focusPosition; // (0,1)top/bottom (2,3) left/right

    public DRAMEREXDistanceLabel()
    {
    }

}
