/*
 * Runs an action on the thread that owns an ISynchronizeInvoke target, through blocking Invoke
 * when required and directly otherwise, including for a null target.
 */
using System;
using System.ComponentModel;


namespace PritaTo.Client.Common
{
    public static class ISynchronizeInvokeExtensions
    {
        public static void InvokeIfRequired(this ISynchronizeInvoke sync,
                                                    Action action)
        {
            if (sync != null && sync.InvokeRequired)
                sync.Invoke(action, new object[0]);
            else
                action();
        }
    }
}
