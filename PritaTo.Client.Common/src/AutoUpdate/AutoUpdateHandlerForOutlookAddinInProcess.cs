/*
 * Supplies the Windows product and the wrapper's client user agent to the shared update flow. An
 * update check through this handler therefore asks the service for the Windows download.
 */
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common.AutoUpdate
{
    internal class AutoUpdateHandlerForOutlookAddinInProcess : AutoUpdateHandler
    {
        public AutoUpdateHandlerForOutlookAddinInProcess(InstallationDetails installDetails) : base(installDetails)
        {
        }

        protected override Product Product
        {
            get
            {
                return Product.Windows;
            }
        }

        protected override string UserAgent
        {
            get
            {
                return PritaToClientWrapper.ClientUserAgent;
            }
        }
    }
}
