/*
 * Ties a read mail item that is open in an inspector to one wrapper, keyed by the item's tracker
 * key. FindOrCreate reuses a wrapper that has the same key. Otherwise it stores the item and the
 * inspector, subscribes to the inspector's activation and the item's close and property changes,
 * and then tracks the new wrapper. CreateCommandBarButtons adds the product menu and sends all
 * three print buttons to one handler. Dispose undoes those subscriptions and disposes the menu and
 * its command bar wrapper before the base.
 */
using System;
using System.Linq;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
    partial class ReadWrapper
    {
        /// <summary>
        /// Returns the tracked wrapper of the inspector's mail item, creating one when there is
        /// none; null for an inspector showing no mail item. A protected message opens on the
        /// add-in's page at the first activation.
        /// </summary>
        public static ReadWrapper FindOrCreate(Outlook._Inspector inspector)
        {
            // The as-cast yields null for items that are not mail, such as appointments or
            // contacts; these get no wrapper.
            var mailItem = inspector.CurrentItem as Outlook.MailItem;
            if (mailItem == null)
                return null;

            var trackerKey = ReadFormRegion.GetTrackerKey(mailItem);
            // A wrapper with an equal key is returned unchanged and keeps the inspector it was
            // created with.
            var wrapper = Wrappers.FirstOrDefault(w => w._trackerKey == trackerKey);
            if (wrapper != null)
                return wrapper;

            wrapper = new ReadWrapper(trackerKey);
            wrapper._mailItem = mailItem;
            wrapper._inspector = inspector;
            wrapper._showReadFormOnActivate = wrapper.IsProtectedMessage;

            ((Outlook.InspectorEvents_10_Event)inspector).Activate += wrapper.Inspector_Activate;
            ((Outlook.InspectorEvents_10_Event)inspector).Deactivate += wrapper.Inspector_Deactivate;
            ((Outlook.ItemEvents_10_Event)mailItem).Close += wrapper.ReadWrapper_Close;
            ((Outlook.ItemEvents_10_Event)mailItem).PropertyChange += wrapper.MailItem_PropertyChange;

            wrapper.TrackWrapper();
            return wrapper;
        }

        /// <summary>
        /// Adds the product menu to the inspector's menu bar and takes over its print buttons.
        /// </summary>
        private void CreateCommandBarButtons()
        {
            CommandBars commandBars = _inspector.CommandBars;

            _commandBarWrapper = new OutlookCommandBarWrapper();
            _menuPritaTo = new PritaToCommandBarPopup(_commandBarWrapper);
            // Position 0 puts the menu after the existing menus on the bar.
            _menuPritaTo.Create(commandBars.ActiveMenuBar, 0);

            // Quick print is taken over here, unlike in the explorer. A control that is not found
            // comes back null and is skipped below.
            _quickPrint = commandBars.FindControl(Type.Missing, MsoIds.QuickPrint, Type.Missing, Type.Missing) as CommandBarButton;
            _filePrint = commandBars.FindControl(Type.Missing, MsoIds.FilePrint, Type.Missing, Type.Missing) as CommandBarButton;
            _filePrintPreview = commandBars.FindControl(Type.Missing, MsoIds.FilePrintPreview, Type.Missing, Type.Missing) as CommandBarButton;
            // All three buttons share _printBtn_Click, so that one handler serves quick print,
            // print and print preview.
            foreach (var button in new[] { _quickPrint, _filePrint, _filePrintPreview })
            {
                if (button != null)
                    button.Click += _printBtn_Click;
            }
        }

        public override void Dispose()
        {
            ((Outlook.InspectorEvents_10_Event)_inspector).Activate -= Inspector_Activate;
            ((Outlook.InspectorEvents_10_Event)_inspector).Deactivate -= Inspector_Deactivate;
            ((Outlook.ItemEvents_10_Event)_mailItem).Close -= ReadWrapper_Close;
            ((Outlook.ItemEvents_10_Event)_mailItem).PropertyChange -= MailItem_PropertyChange;

            // The same null checks as at creation skip the buttons that were never found.
            foreach (var button in new[] { _quickPrint, _filePrint, _filePrintPreview })
            {
                if (button != null)
                    button.Click -= _printBtn_Click;
            }
            // The popup is disposed before the wrapper it was built on. Both fields are then
            // nulled, so these steps are skipped if they are reached again.
            if (_menuPritaTo != null)
            {
                _menuPritaTo.Dispose();
                _menuPritaTo = null;
            }
            if (_commandBarWrapper != null)
            {
                _commandBarWrapper.Dispose();
                _commandBarWrapper = null;
            }
            // The base dispose runs last, after every handler on the inspector, the item and the
            // buttons has been removed.
            base.Dispose();
        }
    }
}
