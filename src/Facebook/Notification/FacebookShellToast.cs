/*
 * Implements IShellToast explicitly by passing each member through to the inherited ShellToast
 * members. Code that holds only the interface can then set up and show a real system toast.
 */
using System;
using Microsoft.Phone.Shell;

namespace Facebook.Notification
{
    public class FacebookShellToast : ShellToast, IShellToast
    {
        #region IShellToast Members

        string IShellToast.Content
        {
            get
            {
                return this.Content;
            }
            set
            {
                this.Content = value;
            }
        }

        Uri IShellToast.NavigationUri
        {
            get
            {
                return this.NavigationUri;
            }
            set
            {
                this.NavigationUri = value;
            }
        }

        string IShellToast.Title
        {
            get
            {
                return this.Title;
            }
            set
            {
                this.Title = value;
            }
        }

        void IShellToast.Show()
        {
            // Explicit interface members can only be reached through the interface, so this binds
            // to the public inherited Show and does not call itself.
            this.Show();
        }

        #endregion
    }
}
