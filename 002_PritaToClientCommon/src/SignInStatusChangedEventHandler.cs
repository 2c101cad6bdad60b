using System;

namespace PritaTo.Client.Common
{
    public delegate void SignInStatusChangedEventHandler(object sender, EventArgs e);
}
