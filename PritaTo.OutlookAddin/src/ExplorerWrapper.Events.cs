/*
 * Hooks an Outlook explorer window's events and, when asked, adds the product menu and hooks its
 * print and print-preview buttons. The constructor subscribes six explorer events.
 * CreateCommandBars builds the menu. Dispose removes each of those subscriptions, disposes the
 * menu before the command bar wrapper it was created with, releases reply tracking for the
 * selected item and drops the wrapper from s_wrappers.
 */
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
	internal partial class ExplorerWrapper
	{
		/// <summary>
		/// Follows the explorer's events; on versions with classic menus the product menu is built
		/// at its first activation.
		/// </summary>
		private ExplorerWrapper(Explorer explorer)
		{
			// Type.Missing stands in for the optional COM arguments of the FindControl calls
			// below.
			missing = Type.Missing;
			_explorer = explorer;
			_createCommandBarsOnActivate = ShouldCreateCommandBars;

			// Subscribing goes through the event interface because Explorer also has Activate and
			// Close methods with the same names.
			ExplorerEvents_10_Event events = explorer;
			events.Activate += ExplorerWrapper_Activate;
			events.Deactivate += ExplorerWrapper_Deactivate;
			events.SelectionChange += _explorer_SelectionChange;
			events.ViewSwitch += _explorer_ViewSwitch;
			events.Close += ExplorerBuddy_Close;
			events.InlineResponse += ExplorerWrapper_InlineResponse;
		}

		/// <summary>
		/// Adds the product menu to the menu bar, before the control at position before (0 puts it
		/// last), and takes over the print buttons.
		/// </summary>
		private void CreateCommandBars(int before)
		{
			CommandBars commandBars = _explorer.CommandBars;

			_commandBarWrapper = new OutlookCommandBarWrapper();
			_menuPritaTo = new PritaToCommandBarPopup(_commandBarWrapper);
			_menuPritaTo.Create(commandBars.ActiveMenuBar, before);

			// FindControl looks up a built-in control by its ID. The as-cast leaves null when the
			// control is absent or is not a button, so its handler is hooked only when one is
			// found.
			_filePrint = commandBars.FindControl(missing, MsoIds.FilePrint, missing, missing) as CommandBarButton;
			if (_filePrint != null)
				_filePrint.Click += _filePrint_Click;
			_filePrintPreview = commandBars.FindControl(missing, MsoIds.FilePrintPreview, missing, missing) as CommandBarButton;
			if (_filePrintPreview != null)
				_filePrintPreview.Click += _filePrintPreview_Click;
		}

		public void Dispose()
		{
			// Each handler is removed through the same event interface it was added through.
			ExplorerEvents_10_Event events = _explorer;
			events.Activate -= ExplorerWrapper_Activate;
			events.Deactivate -= ExplorerWrapper_Deactivate;
			events.SelectionChange -= _explorer_SelectionChange;
			events.ViewSwitch -= _explorer_ViewSwitch;
			events.Close -= ExplorerBuddy_Close;
			events.InlineResponse -= ExplorerWrapper_InlineResponse;

			if (_filePrint != null)
				_filePrint.Click -= _filePrint_Click;
			if (_filePrintPreview != null)
				_filePrintPreview.Click -= _filePrintPreview_Click;
			if (_menuPritaTo != null)
			{
				// The popup goes first, while the command bar wrapper it was built on still
				// exists.
				_menuPritaTo.Dispose();
				_menuPritaTo = null;
			}
			if (_commandBarWrapper != null)
			{
				_commandBarWrapper.Dispose();
				_commandBarWrapper = null;
			}
			// Reply and forward tracking for the last selected read item is released by its key.
			if (_selectedTrackerKey != null)
			{
				ReadMailItemEventWrapper.UnbindEvents(_selectedTrackerKey);
				_selectedTrackerKey = null;
			}
			// Removed last, so the wrapper stays listed until all its handlers are gone.
			s_wrappers.Remove(this);
		}
	}
}
