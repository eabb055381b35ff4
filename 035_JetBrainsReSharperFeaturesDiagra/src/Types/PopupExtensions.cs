/*
 * Keeps a WPF popup open for a set time and then closes it. Each call attaches a DispatcherTimer,
 * an Opened handler and a Stop command binding to the popup. Executing Stop on the popup reaches
 * that binding, which is how a later call cancels an earlier timer before adding its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using JetBrains.Application;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    internal static class PopupExtensions
    {
        /// <summary>
        /// Opens the popup and keeps it open for the given time.
        /// </summary>
        /// <remarks>Any close timer started by a previous call is stopped first, so it is safe to call this method multiple times.
        /// </remarks>
        public static void Open(this Popup popup, TimeSpan durationToStayOpen)
        {
            // Runs before the new binding exists, so the Stop raised here can only reach a binding
            // left by an earlier call.
            StopAnyPreviousPopupCloseTimer(popup);
            PreparePopupForAutoClose(popup, durationToStayOpen);
            popup.Open();
        }

        private static void PreparePopupForAutoClose(this Popup popup, TimeSpan durationToStayOpen)
        {
            // The timer starts only once the popup is open, either already or when it opens.
            var autoCloseTimer = new DispatcherTimer
                                     {
                                         Interval = durationToStayOpen
                                     };

            // The countdown starts only once the popup is reported as opened, so the duration is
            // measured from when it is shown.
            EventHandler onOpenedHandler =
                (sender, args) => autoCloseTimer.Start();

            var stopCommand =
                new CommandBinding(ApplicationCommands.Stop);

            stopCommand.Executed += (o, args) =>
                                        {
                                            // Cancelling through Stop only detaches the timer,
                                            // handler and binding; the popup's open state is left
                                            // as it is.
                                            CleanUp(popup, onOpenedHandler, stopCommand, autoCloseTimer);
                                        };

            autoCloseTimer.Tick += (o, eventArgs) =>
                                       {
                                           // Cleans up before closing, so the repeating timer
                                           // fires only once and leaves no handlers behind.
                                           CleanUp(popup, onOpenedHandler, stopCommand, autoCloseTimer);
                                           popup.Close();
                                       };

            popup.CommandBindings.Add(stopCommand);
            popup.Opened += onOpenedHandler;
            // Opened is not raised again for a popup that is already open, so the timer is started
            // directly here.
            if (popup.IsOpen)
                autoCloseTimer.Start();
        }

        private static void Open(this Popup popup)
        {
            popup.IsOpen = true;
        }

        private static void Close(this Popup popup)
        {
            popup.IsOpen = false;
        }

        private static void StopAnyPreviousPopupCloseTimer(this Popup popup)
        {
            ApplicationCommands.Stop.Execute(null, popup);
        }

        private static void CleanUp(this Popup popup,
                                    EventHandler onOpenedHandler,
                                    CommandBinding closeCommand,
                                    DispatcherTimer autoCloseTimer)
        {
            autoCloseTimer.Stop();
            popup.CommandBindings.Remove(closeCommand);
            popup.Opened -= onOpenedHandler;
        }
    }
}
