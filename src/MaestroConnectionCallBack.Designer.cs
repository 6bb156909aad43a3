namespace MaestroConnector
{
    public delegate void MaestroConnectionCallBack(string status);
}
