namespace MaestroConnector
{
    public delegate void MaestroConnectionSendFileCallBack(string status);
}
