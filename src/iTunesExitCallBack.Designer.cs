namespace MaestroConnector
{
    public delegate void iTunesExitCallBack(string status);
}
