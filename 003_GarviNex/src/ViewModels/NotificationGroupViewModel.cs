/*
 * Keeps the list of live notification bars, which is fed by the shared NotifyUser service and
 * pruned by a background thread. The constructor subscribes to the service and starts that thread
 * with the token of its own cancellation source. Each incoming notification becomes a new bar
 * appended to Notifications. About every 100 milliseconds the thread removes bars whose timeout
 * has passed, doing each removal on the UI thread. Once the main window exists, the thread hooks
 * its Closing event to cancel the source, which ends the loop.
 */
using System;
using System.Collections.ObjectModel;

using System.Reactive;
using Avalonia.Threading;
using AlvoTro;
using AlvoTro.Platform;
using GarviNex.Views;
using System.Collections.Generic;
using System.Threading;


namespace GarviNex.ViewModels
{
    public class NotificationGroupViewModel : ViewModelBase
    {

        private Thread removeTimedOutThread;
        private CancellationTokenSource source = new CancellationTokenSource();

        public ObservableCollection<NotificationBarViewModel> Notifications { get; set; } = new ObservableCollection<NotificationBarViewModel>();
        private bool windowOpened = false;


        public NotificationGroupViewModel(IPlatform platform) : base(platform)
        {
            NotifyUser.Instance.OnNotification += onMessage;
            removeTimedOutThread = new Thread(new ParameterizedThreadStart(removeTimedOut));
            // The token is passed boxed as the thread's start argument, and removeTimedOut checks
            // it and unboxes it.
            removeTimedOutThread.Start(source.Token);
        }

        #region Event Handlers

        /// <summary>
        /// Null link text or a null action from the event become empty text and a no-op. Types
        /// other than Show, Error and Success add no bar.
        /// </summary>
        private void onMessage(object sender, NotifyUserEventArgs args)
        {
            // Create a notification based on the notification type
            string linkText = string.Empty;
            Action linkAction = () => { };
            switch (args.Type)
            {
                case NotificationType.Show:
                    linkText = args.LinkText ?? string.Empty;

                    linkAction = args.LinkAction ?? (() => { });
                    Notifications.Add(NotificationBarViewModel.CreateShow(args.Message, linkText, linkAction));
                    break;
                case NotificationType.Error:
                    linkText = args.LinkText ?? string.Empty;
                    linkAction = args.LinkAction ?? (() => { });
                    // Error bars also carry the event's details and exception, and they never
                    // expire on their own.
                    Notifications.Add(NotificationBarViewModel.CreateError(args.Message, args.Details, args.Exception, linkText, linkAction));
                    break;
                case NotificationType.Success:
                    linkText = args.LinkText ?? string.Empty;
                    linkAction = args.LinkAction ?? (() => { });
                    Notifications.Add(NotificationBarViewModel.CreateSuccess(args.Message, linkText, linkAction));
                    break;

            }

        }

        #endregion

        private void removeTimedOut(object obj)
        {
            // Stops the thread at once unless the start argument is a boxed CancellationToken.
            if (obj == null || obj.GetType() != typeof(CancellationToken))
            {
                throw new Exception("Unable to manage devices without a cancellation token");
            }

            CancellationToken cancellationToken = (CancellationToken)obj;

            // The loop runs until the main window closes, so notifications added later expire too.
            while (!cancellationToken.IsCancellationRequested)
            {


                var window = MainWindow.GetMainWindow();
                // The window may not exist yet when the thread starts, so this check is repeated
                // on every pass; windowOpened makes sure the Closing handler is attached only
                // once.
                if (!windowOpened && window != null)
                {
                    window.Closing += (object sender, Avalonia.Controls.WindowClosingEventArgs args) =>
                    {
                        source.Cancel();

                    };
                    windowOpened = true;
                }

                List<NotificationBarViewModel> list = new List<NotificationBarViewModel>();

                // A copy, as the UI thread may add notifications meanwhile.
                foreach (NotificationBarViewModel nvm in Notifications.ToArray())
                {
                    // Skips MaxValue bars, which stay until closed; every other bar goes once its
                    // creation time plus five seconds has passed.
                    if (nvm.Timeout != DateTime.MaxValue && nvm.Timeout < DateTime.Now)
                    {
                        list.Add(nvm);
                    }
                }

                if (list.Count > 0)
                {
                    foreach (NotificationBarViewModel nvm in list)
                    {


                        try
                        {
                            // Removal runs on the UI thread because the view is bound to this
                            // collection. Invoke blocks this thread until the removal finishes,
                            // and any failure is ignored so the loop keeps running.
                            Dispatcher.UIThread.Invoke(() =>
                            {
                                Notifications.Remove(nvm);
                            });
                        }
                        catch
                        {
                        }
                    }
                }

                // Wait 100 milliseconds
                Thread.Sleep(100);

            }
        }
    }
}
