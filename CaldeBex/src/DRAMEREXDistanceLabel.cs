using System.Windows.Forms;

/// <summary>
/// Each entry pairs a text label with its tick mark on the image.
/// </summary>
class DRAMEREXDistanceLabel // These are the labels on the image
{
    public Label m_labelString;
    public Label m_tickMark;
    /// <summary>
    /// The stop's distance in centimetres and in inches (65535 is infinity), and its focus
    /// position.
    /// </summary>
    public int m_distanceCm;
    public int m_distanceInches;
    public int m_focusPosition;

    public DRAMEREXDistanceLabel()
    {
    }

}
