using System;

namespace PritaTo.OutlookAddin
{
	/// <summary>
	/// Tells Outlook not to wrap the next inspector that's opened by calling NewInspector.
	/// 
	/// Use the standard dispose() semantics to not wrap an inspector:
	/// using (new PreventNewInspectorWrapping()) {
	///   mod._outlook.Inspectors.Add(new_item);
	/// }
	/// </summary>
	class PreventNewInspectorWrapping : IDisposable
	{
		/// <summary>
		/// Makes Dispose idempotent so a second call never pops the counter an extra time.
		/// </summary>
		bool _isDisposed = false;

		public PreventNewInspectorWrapping()
		{
			// Each instance pushes once and pops once on Dispose, so nested usings stay balanced.
			ComposeInspectorWrapper.PushDontWrapNewInspectors();
		}

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}
			_isDisposed = true;
			ComposeInspectorWrapper.PopDontWrapNewInspectors();
			GC.SuppressFinalize(this);
		}
	}
}
