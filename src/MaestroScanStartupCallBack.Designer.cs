namespace MaestroConnector
{
    public delegate void MaestroScanStartupCallBack(string status);
}
