/*
 * Holds a Word application reference. On Dispose, it sets CustomizationContext.Saved to true,
 * logging any failure instead of throwing it. A null reference makes Dispose do nothing.
 */
using System;
using System.Windows.Forms;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
    internal class WordMailCustomizationContext : IDisposable
    {
        private dynamic _wordApp;

        public WordMailCustomizationContext(object wordApp)
        {
            _wordApp = wordApp;
        }

        public void Dispose()
        {
            if (_wordApp != null)
            {
                try
                {
                    _wordApp.CustomizationContext.Saved = true;
                }
                catch(Exception ex)
                {
                    ErrorHandling.Log("Failed ending CustomizationContext: " + ex.ToString(), false);
                }
            }
        }
    }
}
