namespace CaldeBex
{
    /// <summary>
    /// The settings the Configure Device dialog hands back; canceled is set when the user cancels.
    /// </summary>
    public class ConfigureFormSettings
    {
        public int baud_rate;
        public bool verbose_mode;
        public bool legacy_mode;
        public bool canceled;
    }
}
