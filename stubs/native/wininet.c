/* Stand-in for the Windows WININET.dll function that MaestroConnection.cs calls: the machine is
   always connected, over a LAN (INTERNET_CONNECTION_LAN). Built as libWININET.so. */
int InternetGetConnectedState(int *lpdwFlags, int dwReserved) { *lpdwFlags = 0x2; return 1; }
