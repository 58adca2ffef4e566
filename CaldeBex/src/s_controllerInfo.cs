/// <summary>
/// What GetBasicInfo learns about one controller: revisions, serial number and library state.
/// </summary>
class s_controllerInfo
{
    public string hwrev = "";
    public string swrev = "";
    public string serialnum = "";
    public int libraryrevision = -1;
    public bool nolibrary;
    public bool nodevice;
}
