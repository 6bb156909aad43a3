namespace MaestroConnector
{
    public delegate void MaestroScanCallBack(string intTotal, string media_key);
}
