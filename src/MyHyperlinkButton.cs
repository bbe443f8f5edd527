/*
 * Lets outside code raise a hyperlink click through the protected OnClick.
 */
using System.Windows.Controls;

namespace TransparentFont
{
    public class MyHyperlinkButton : HyperlinkButton
    {
        public void ClickMe()
        {
            OnClick();
        }
    }
}
