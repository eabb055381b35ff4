/*
 * Implements the profiler host and launcher UI for Rider: yes/no questions are shown as a message
 * box through the threading dispatcher, and progress reporting is replaced by an indicator that
 * does nothing.
 */
using System;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Rider
{
    public class RiderHostUI : IHostUI, ILauncherUI
    {
        private readonly IThreading myThreading;

        public RiderHostUI(IThreading threading)
        {
            myThreading = threading;
        }

        public bool ShowYesNo(string id, string message, bool defaultButton)
        {
            var res = false;
            // The captured res is read after Invoke returns, so this relies on Invoke running the
            // action before it returns. The zero handle gives the box no owner window.
            myThreading.Dispatcher.Invoke("RiderHostUI.ShowYesNo", () => res = MessageBox.ShowYesNo(message, "Performance Profiler", IntPtr.Zero, defaultButton));
            return res;
        }

        public IProgressIndicator GetProgressor(Lifetime lifetime)
        {
            // The lifetime is ignored; every call gets a fresh null indicator.
            return NullProgressIndicator.Create();
        }
    }
}
