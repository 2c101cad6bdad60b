namespace PritaTo.OutlookAddin {
    using Microsoft.Office.Interop.Outlook;

    partial class ReadFormRegion {
        /// <summary>
        /// Shows the message of the region's item in place of the region's body area; the
        /// wrapper disposes itself when the region closes.
        /// </summary>
        private ReadFormRegion(FormRegionBase region, bool readingPane) {
            _region = region;
            _mailItem = region.Item as MailItem;
            _readingPaneLayout = readingPane;
            if (_mailItem != null)
                _trackerKey = GetTrackerKey(_mailItem);

            _region.Close += Dispose;
            Init();
        }
    }
}
