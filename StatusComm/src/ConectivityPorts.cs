namespace StatusComm
{
    /// <summary>
    /// The ports whose device counts the general status panel sums.
    /// </summary>
    public enum ConectivityPorts
    {
        Wireless,
        LAN,
        Cellular,
        BluetoothLAP,
        USB,
        FireWire,
        WPD
    }
}
