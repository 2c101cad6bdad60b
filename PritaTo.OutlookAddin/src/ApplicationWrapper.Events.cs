using Microsoft.Office.Interop.Outlook;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
    partial class ApplicationWrapper
    {
        /// <summary>
        /// Connects the add-in to Outlook once Outlook has its windows (from OnStartupComplete, or
        /// at connection when the add-in is loaded later): creates the processing window, follows
        /// sends, quit and new windows, wraps the open explorers and starts the background work.
        /// Only the current instance does anything.
        /// </summary>
        public void Start()
        {
            if (s_current != this)
                return;

            var processForm = ProcessMessagesForm;

            ((ApplicationEvents_11_Event)_application).ItemSend += Outlook_ItemSend;
            ((ApplicationEvents_11_Event)_application).Quit += ApplicationWrapper_Quit;

            _explorers = _application.Explorers;
            _explorers.NewExplorer += _explorers_NewExplorer;
            _inspectors = _application.Inspectors;
            _inspectors.NewInspector += _inspectors_NewInspector;

            foreach (_Explorer explorer in _explorers.AsEnumerable())
                ExplorerWrapper.Create((Explorer)explorer);

            SetUpMapiStoreEventSinks();
            FindOutboxFoldersLater();
            UpdateUsernames();
            RefreshMessagePoliciesAsync();
        }

        /// <summary>
        /// Undoes Start when the add-in is unloaded: events, store sinks, every wrapper, the
        /// processing window and the temp files. A new ApplicationWrapper may then become current.
        /// </summary>
        public void Dispose()
        {
            if (s_current != this)
                return;

            ((ApplicationEvents_11_Event)_application).ItemSend -= Outlook_ItemSend;
            ((ApplicationEvents_11_Event)_application).Quit -= ApplicationWrapper_Quit;
            if (_explorers != null)
                _explorers.NewExplorer -= _explorers_NewExplorer;
            if (_inspectors != null)
                _inspectors.NewInspector -= _inspectors_NewInspector;

            ShutdownMapiStoreEventSinks();
            _mapiStoreEventConnections = null;

            ExplorerWrapper.DisposeAll();
            ComposeInlineResponseWrapper.DisposeAll();
            ComposeInspectorWrapper.DisposeAll();
            ReadWrapper.DisposeAll();
            ReadFormRegion.DisposeAll();
            ReadMailItemEventWrapper.DisposeAll();

            if (_processMessageForm != null)
            {
                _processMessageForm.Dispose();
                _processMessageForm = null;
            }

            TempFileManager.DeleteGlobalNow();
            s_current = null;
        }
    }
}
