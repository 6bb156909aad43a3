/* Stand-in for the Windows user32.dll functions that App.cs calls. Linux has no such windows to
   raise, so each one does nothing and returns 0. Built as libuser32.so. */
unsigned int BringWindowToTop(unsigned int hwnd) { return 0; }
unsigned int SwitchToThisWindow(unsigned int hwnd) { return 0; }
unsigned int SetForegroundWindow(unsigned int hwnd) { return 0; }
unsigned int SetActiveWindow(unsigned int hwnd) { return 0; }
unsigned int FindWindow(const char *lpClassName, const char *lpWindowName) { return 0; }
unsigned int ShowWindow(unsigned int hwnd, int showCommand) { return 0; }
unsigned int UpdateWindow(unsigned int hwnd) { return 0; }
