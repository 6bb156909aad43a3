namespace MaestroConnector
{
    public delegate void MaestroScanCallBack(string progress, string status);
}
