/*
 * Static helpers for the form: one checks a tab page's tagged fields for empty text, and the other
 * builds a fixed code string.
 */
using System.Windows.Forms;

namespace Ixvivik.ApplicationServicesClientUI
{
    public class ApplicationServicesClientUIHelper
    {
        public static bool ValidatePage(TabPage tp)
        {
            bool valid = true;
            foreach (Control c in tp.Controls)
            {
                // Only direct child controls tagged "tt" are checked, and the loop visits all of
                // them, so every empty one turns pink.
                if ((string)c.Tag == "tt")
                {
                    if (c.Text == "")
                    {
                        c.BackColor = System.Drawing.Color.Pink;
                        valid = false;
                    }
                    else
                    {
                        c.BackColor = System.Drawing.Color.White;
                    }
                }
            }
            return valid;
        }
        public static string CreateAdminCode()
        {
            // The leading empty string makes each + a string concatenation rather than integer
            // addition of the char codes.
            return "" + (char)18 + (char)5 + (char)4 + (char)5 + (char)22;
        }
    }
}
