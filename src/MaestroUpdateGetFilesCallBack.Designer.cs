namespace MaestroConnector
{
    public delegate void MaestroUpdateGetFilesCallBack(string status);
}
