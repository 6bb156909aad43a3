/*
 * Sends mouse-activate, left-button-down and middle-button-down messages straight to the default
 * window procedure, which skips the WebBrowser control's own handling of them; all other messages
 * take the normal path.
 */
using System.Windows.Forms;

namespace MaestroConnector {
    public class DerivedWebBrowser : WebBrowser {

        protected override void WndProc(ref Message m) {

            switch (m.Msg) {

                // WM_MOUSEACTIVATE
                case 0x0021:
                    // WM_LBUTTONDOWN
                case 0x0201:
                    // WM_MBUTTONDOWN
                case 0x0207:

                    this.DefWndProc(ref m);
                    break;

                default:

                    base.WndProc(ref m);
                    break;
            }
        }
    }
}
