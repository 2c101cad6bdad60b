/*
 * A WinForms WebBrowser that registers itself as the document's UI host handler, so it sets the
 * host flags, supplies the script external object and answers context menu and UI requests. The
 * constructor loads a blank page first so a document exists to cast to ICustomDoc; after that the
 * document calls the explicit IDocHostUIHandler methods below, most of which decline by returning
 * E_NOTIMPL or S_FALSE.
 */
using System;
using System.Windows.Forms;
using MsHtmHstInterop;

namespace PritaTo.Client.Common.UI
{
	internal class CustomWebBrowser : WebBrowser, IDocHostUIHandler
	{
		WebBrowserSiteBase _siteBase;
		const uint DOCHOSTUIFLAG_ENABLE_REDIRECT_NOTIFICATION = 0x04000000;
		private const int S_OK = 0;
		private const int S_FALSE = 1;
		private const int E_NOTIMPL = unchecked((int)0x80004001);

		public CustomWebBrowser()
			: base()
		{
			// The next line dereferences base.Document, so a document has to exist before
			// SetUIHandler can be called.
			base.Navigate("about:blank");
			((ICustomDoc)base.Document.DomDocument).SetUIHandler(this);
		}

		protected override WebBrowserSiteBase CreateWebBrowserSiteBase()
		{
			// Keeps a reference to the site the base class builds and hands the same instance
			// back.
			_siteBase = base.CreateWebBrowserSiteBase();
			return (_siteBase);
		}

		int IDocHostUIHandler.EnableModeless(int fEnable)
		{
			return E_NOTIMPL;
		}

		int IDocHostUIHandler.FilterDataObject(MsHtmHstInterop.IDataObject pDO, out MsHtmHstInterop.IDataObject ppDORet)
		{
			ppDORet = null;
			return E_NOTIMPL;
		}

		int IDocHostUIHandler.GetDropTarget(MsHtmHstInterop.IDropTarget pDropTarget, out MsHtmHstInterop.IDropTarget ppDropTarget)
		{
			ppDropTarget = null;
			return E_NOTIMPL;
		}

		int IDocHostUIHandler.GetExternal(out object ppDispatch)
		{
			// Script asking for the external object gets whatever is in ObjectForScripting, and
			// S_OK is returned even when that is null.
			ppDispatch = ObjectForScripting;
			return S_OK;
		}

		int IDocHostUIHandler.GetHostInfo(ref _DOCHOSTUIINFO pInfo)
		{
			// dwFlags is assigned, not OR'd, so flags the caller put in are dropped; with scroll
			// bars on and visual styles on the result is DISABLE_SCRIPT_INACTIVE, NO3DOUTERBORDER,
			// FLAT_SCROLLBAR, THEME and the redirect bit.
			pInfo.dwDoubleClick = 0;
			pInfo.dwFlags = (uint)(DOCHOSTUIFLAG.DOCHOSTUIFLAG_DISABLE_SCRIPT_INACTIVE | DOCHOSTUIFLAG.DOCHOSTUIFLAG_NO3DOUTERBORDER);
			// Exactly one of FLAT_SCROLLBAR or SCROLL_NO is added, following ScrollBarsEnabled.
			if (this.ScrollBarsEnabled)
			{
				pInfo.dwFlags |= (uint)DOCHOSTUIFLAG.DOCHOSTUIFLAG_FLAT_SCROLLBAR;
			}
			else
			{
				pInfo.dwFlags |= (uint)DOCHOSTUIFLAG.DOCHOSTUIFLAG_SCROLL_NO;
			}
			
			// Exactly one of THEME or NOTHEME is added.
			if (Application.RenderWithVisualStyles)
				pInfo.dwFlags |= (uint)DOCHOSTUIFLAG.DOCHOSTUIFLAG_THEME;
			else
				pInfo.dwFlags |= (uint)DOCHOSTUIFLAG.DOCHOSTUIFLAG_NOTHEME;

			// This bit comes from the local constant, not from the DOCHOSTUIFLAG type.
			pInfo.dwFlags |= DOCHOSTUIFLAG_ENABLE_REDIRECT_NOTIFICATION;
			return S_OK;
		}

		int IDocHostUIHandler.GetOptionKeyPath(out string pchKey, uint dw)
		{
			pchKey = null;
			return E_NOTIMPL;
		}

		int IDocHostUIHandler.HideUI()
		{
			return E_NOTIMPL;
		}

		int IDocHostUIHandler.OnDocWindowActivate(int fActivate)
		{
			return E_NOTIMPL;
		}

		int IDocHostUIHandler.OnFrameWindowActivate(int fActivate)
		{
			return E_NOTIMPL;
		}

		int IDocHostUIHandler.ResizeBorder(ref tagRECT prcBorder, IOleInPlaceUIWindow pUIWindow, int fRameWindow)
		{
			return E_NOTIMPL;
		}

		/// <summary>
		/// Returns S_FALSE for every dwID and point.
		/// </summary>
		int IDocHostUIHandler.ShowContextMenu(uint dwID, ref tagPOINT ppt, object pcmdtReserved, object pdispReserved)
		{
			return S_FALSE;
		}

		int IDocHostUIHandler.ShowUI(uint dwID, IOleInPlaceActiveObject pActiveObject, IOleCommandTarget pCommandTarget, IOleInPlaceFrame pFrame, IOleInPlaceUIWindow pDoc)
		{
			return S_FALSE;
		}

		int IDocHostUIHandler.TranslateAccelerator(ref tagMSG lpmsg, ref Guid pguidCmdGroup, uint nCmdID)
		{
			return S_FALSE;
		}

		int IDocHostUIHandler.TranslateUrl(uint dwTranslate, string pchURLIn, out string ppchURLOut)
		{
			// No replacement URL is given, and S_FALSE is returned for every input.
			ppchURLOut = null;
			return S_FALSE;
		}

		int IDocHostUIHandler.UpdateUI()
		{
			return E_NOTIMPL;
		}
	}


}
