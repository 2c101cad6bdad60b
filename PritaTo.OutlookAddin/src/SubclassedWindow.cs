using System;
using System.Windows.Forms;

using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
	/// <summary>
	/// Used for subclassing e.g. the COM Outlook Explorer window to hook into messages for size, position changes right before closing, etc.
	/// </summary>
	sealed class SubclassedWindow : NativeWindow
    {
        #region -- Public Events --

        public event EventHandler SizeChanged;		//message is WM_SIZE
        public event EventHandler WindowPositionChanging; //message is WM_WINDOWPOSCHANGING (fires right before window is closed)
        public event EventHandler WindowPositionChanged;  // messsage is WM_WINDOWPOSCHANGED


        #endregion ///-- Public Events --



        /// <summary>
        /// The base is called first so that Outlook processes the message before listeners run. The
        /// events are raised after the window has handled the message.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
			//0x05 - Size Changed reference: http://msdn.microsoft.com/en-us/library/windows/desktop/ms632646(v=vs.85).aspx
			// 0x46 - WM_WINDOWPOSCHANGING - This is what lets us hook right at the window close and before it shuts down Outlook/PT
			// http://msdn.microsoft.com/en-us/library/windows/desktop/ms632633(v=vs.85).aspx
			if (m.Msg == 0x05)
			{
                OnSizeChanged();
			}

			if ( m.Msg == 0x46 )
			{
				OnWindowPositionChanging();
			}

			// 0x47 is WM_WINDOWPOSCHANGED.
			if (m.Msg == 0x47)
			{
				OnWindowPositionChanged();
			}

        }



        #region --Private Methods - SubclassedWindow - Events --

		/// <summary>
		/// Fires when window is being Sized (before mouse up)
		/// </summary>
        private void OnSizeChanged()
        {
            if (this.SizeChanged != null)
            {
                // Listeners receive null event args.
                this.SizeChanged(this, null);
            }
        }

		/// <summary>
		/// Client window processed a WM_WINDOWPOSCHANGING message (right before it is being closed)
		/// </summary>
		private void OnWindowPositionChanging()
		{
			if ( WindowPositionChanging != null )
			{
				this.WindowPositionChanging(this,  null);
			}
		}

		/// <summary>
		/// The size, position, or Z order of the window has been changed as a result of a call to the SetWindowPos function or another window-management function.
		/// http://msdn.microsoft.com/en-us/library/windows/desktop/ms632635(v=vs.85).aspx
		/// </summary>
		private void OnWindowPositionChanged()
		{
			if ( WindowPositionChanged != null )
			{
				this.WindowPositionChanged(this, null);
			}
		}


        #endregion ///--Private Methods - SubclassedWindow - Events --

    }
}
