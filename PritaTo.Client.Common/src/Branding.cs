namespace PritaTo.Client.Common
{
    /// <summary>
    /// The product names shown in titles and messages.
    /// </summary>
    public class Branding
    {
        public static readonly Branding Current = new Branding();

        public string ProductName
        {
            get { return "PritaTo Secure Mail"; }
        }

        public string ProductNameShort
        {
            get { return "PritaTo"; }
        }
    }
}
