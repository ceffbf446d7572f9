/*
 * Exposed to COM callers, and its use demands full trust: OnScroll passes the call on to the
 * ExtOnScroll handler if one is set and otherwise does nothing.
 */
namespace Base
{
    using System;
    using System.Diagnostics.Eventing.Reader;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Security.Policy;

    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class WebEvents
    {

        public void OnScroll()
        {
            this.ExtOnScroll?.Invoke();
        }

        public Action ExtOnScroll { get; set; }

        public void onscroll()
        {
        }
    }
}
