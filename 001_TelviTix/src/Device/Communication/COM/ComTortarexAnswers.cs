namespace TelviTix.Device.Communication.COM
{
    /// <summary>
    /// Reply bytes of the unit; CheckMode is answered with ComMasterAE and ComMasterAC in master
    /// mode.
    /// </summary>
    public enum ComTortarexAnswers
    {
        ComMasterAE = 0xAE,
        ComMasterAC = 0xAC
    }
}
