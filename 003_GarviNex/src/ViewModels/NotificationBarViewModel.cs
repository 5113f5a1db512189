/*
 * Holds the state of one notification bar: its message, optional details, a link with its action,
 * a closable flag, a type that picks the background brush, and an expiry time. The static Create
 * methods build ready-made bars for the three visible types, and the private show, error and
 * success helpers set the same properties on an existing bar. Each setter raises change
 * notification. Setters whose value feeds a computed property (Visible, ShowDetails, ShowLink,
 * Background) also raise that property by hand so bindings refresh. The close command resets
 * everything through clear, which hides the bar.
 */
using System;
using System.Reactive;
using System.Text;
using System.Windows.Input;
using AlvoTro;
using AlvoTro.Platform;
using Avalonia.Media;
using Avalonia.Interactivity;
using ReactiveUI;

namespace GarviNex.ViewModels
{
    /// <summary>
    /// Displays messages to the user from a central service. This is displayed by <see cref="NotificationBar"/>
    /// </summary>
    public class NotificationBarViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets the command attached to the <c>X</c> button.
        /// </summary>
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// The displayed title.
        /// </summary>
        public string Message
        {
            get { return msg; }
            set { this.RaiseAndSetIfChanged(ref msg, value); }
        }

        /// <summary>
        /// Additional contents that can be expanded by clicking the link below the message.
        /// </summary>
        public string Details
        {
            get { return details; }
            // ShowDetails is computed from Details, so it has to be raised here by hand; without
            // this a binding would keep the old visibility of the details area.
            set { this.RaiseAndSetIfChanged(ref details, value); this.RaisePropertyChanged(nameof(ShowDetails)); }
        }

        /// <summary>
        /// Gets or sets the text displayed in <see cref="NotificationBar"/>.
        /// </summary>
        /// <value>The additional text.</value>
        public string LinkText
        {
            get { return linkText; }
            set { this.RaiseAndSetIfChanged(ref linkText, value); }
        }

        public Action LinkAction
        {
            get { return linkAction; }
            set { this.RaiseAndSetIfChanged(ref linkAction, value); this.RaisePropertyChanged(nameof(ShowLink)); }
        }

        /// <summary>
        /// Null or empty link text hides the link, but text of only spaces still shows it, unlike
        /// the blank checks used for Details and Message.
        /// </summary>
        public bool ShowLink => !string.IsNullOrEmpty(LinkText);

        public bool ShowDetails => !string.IsNullOrWhiteSpace(Details);

        /// <summary>
        /// A bar is shown only when it has a type other than None and a non-blank message; clear
        /// meets neither condition, so the close command hides the bar.
        /// </summary>
        public bool Visible => Type != NotificationType.None && !string.IsNullOrWhiteSpace(Message);

        public bool IsClosable
        {
            get { return isClosable; }
            set { this.RaiseAndSetIfChanged(ref isClosable, value); ; }
        }

        /// <summary>
        /// Gets or sets the type of the notification, representing what style will be used to display the notification.
        /// </summary>
        public NotificationType Type
        {
            get { return type; }
            // Unlike the other setters this raises even when the value is unchanged, and it also
            // raises Background and Visible because both read the type.
            set { type = value; this.RaisePropertyChanged(nameof(Type)); this.RaisePropertyChanged(nameof(Background)); this.RaisePropertyChanged(nameof(Visible)); }
        }

        private string msg = "Application ready";
        private string details = "";
        private string linkText = "";

        /// <summary>
        /// Starts as a no-op so that invoking the link before an action is assigned does nothing
        /// instead of throwing.
        /// </summary>
        private Action linkAction = () => { };
        private bool isClosable = true;
        public NotificationType type { get; set; } = NotificationType.Show;

        /// <summary>
        /// Computed once, when the instance is built: a bar created at time t expires at t plus 5
        /// seconds, which the group's polling loop checks. CreateError replaces it with
        /// DateTime.MaxValue, which that loop treats as never expiring.
        /// </summary>
        public DateTime Timeout = DateTime.Now + TimeSpan.FromMilliseconds(5000);


        #region Constructors

        public NotificationBarViewModel(IPlatform platform) : base(platform)
        {
            // Closing only calls clear; nothing removes the bar from any collection here.
            CloseCommand = ReactiveCommand.Create(() =>
            {
                clear();
            });
        }

        #endregion

        #region Events & Handlers

        public Brush Background
        {
            get
            {
                // Reads the backing member directly. Show, Error and Success get opaque brushes
                // (alpha 255), while None or any other value gets a fully transparent one (alpha
                // 0). A new brush is created on every read.
                switch (type)
                {
                    case NotificationType.Show:
                        return new SolidColorBrush(Color.FromArgb(255, 121, 158, 181));
                    case NotificationType.Error:
                        return new SolidColorBrush(Color.FromArgb(255, 181, 121, 134));
                    case NotificationType.Success:
                        return new SolidColorBrush(Color.FromArgb(255, 126, 186, 148));
                    default:
                        return new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                }
            }
        }

        #endregion

        #region Public Methods

        private void show(string message)
        {
            Message = message;
            Type = NotificationType.Show;
        }

        private void error(string message, string developerMessage = "")
        {
            Message = message;
            Type = NotificationType.Error;

            if (!string.IsNullOrEmpty(developerMessage))
            {
                LinkText = "Details";
                // The link works only once: running it copies the message and developer message
                // into Details, then empties the link text and swaps in a no-op action.
                LinkAction = () =>
                {
                    Details = Message + "\n\n" + developerMessage;
                    LinkText = string.Empty;
                    LinkAction = () => { };
                };
            }
        }

        private void success(string message)
        {
            Message = message;
            Type = NotificationType.Success;

            LinkText = linkText;
            LinkAction = linkAction;
        }

        private void success(string message, string linkText, Action linkAction)
        {
            Message = message;
            Type = NotificationType.Success;

            LinkText = linkText;
            LinkAction = linkAction;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Setting Type to None makes Visible false, and the no-op action keeps LinkAction non-null
        /// for later clicks.
        /// </summary>
        private void clear()
        {
            Message = "";
            Details = "";
            Type = NotificationType.None;
            LinkText = string.Empty;
            LinkAction = () => { };
        }

        /// <summary>
        /// After the one-shot error link has run, LinkAction is a no-op, so further clicks do
        /// nothing.
        /// </summary>
        private void linkActionButton_Click(object sender, RoutedEventArgs e)
        {
            if (LinkAction != null)
            {
                LinkAction();
            }
        }

        #endregion

        #region Static methods

        public static NotificationBarViewModel CreateSuccess(string message, string linkText, Action linkAction)
        {
            // Depends on MainViewModel.Instance already being set, and keeps the default
            // five-second timeout, so success bars expire on their own.
            return new NotificationBarViewModel(MainViewModel.Instance.Platform)
            {
                Message = message,
                Type = NotificationType.Success,
                LinkText = linkText,
                LinkAction = linkAction
            };
        }

        public static NotificationBarViewModel CreateError(
            string message,
            string developerMessage,
            Exception exception = null,
            string linkText = "",
            Action linkAction = null)
        {

            var notification = new NotificationBarViewModel(MainViewModel.Instance.Platform);
            // MaxValue marks the bar as never expiring, so error bars stay until they are closed.
            notification.Timeout = DateTime.MaxValue;
            notification.Message = message;
            notification.Type = NotificationType.Error;

            var details = new StringBuilder();
            // Details starts with the message, followed by the developer message and the exception
            // text when present, each padded with blank lines. With a non-blank message and
            // nothing else, Details still holds the message plus a line break, so ShowDetails is
            // true.
            details.AppendLine(message);

            if (!string.IsNullOrEmpty(developerMessage))
            {


                details.AppendLine("\n\n");
                details.AppendLine(developerMessage);
                details.AppendLine("\n");
            }

            if (exception != null)
            {
                details.AppendLine(exception.Message);
                details.AppendLine("\n");
                details.AppendLine(exception.StackTrace);
                details.AppendLine("\n");
            }

            notification.Details = details.ToString();

            // The link is attached only when both text and action are given. Otherwise the empty
            // text and the no-op default remain, and ShowLink stays false.
            if (!string.IsNullOrEmpty(linkText) && linkAction != null)
            {
                notification.LinkText = linkText;
                notification.LinkAction = linkAction;
            }

            return notification;

        }

        public static NotificationBarViewModel CreateShow(string message, string linkText = "", Action linkAction = null)
        {
            var notification = new NotificationBarViewModel(MainViewModel.Instance.Platform)
            {
                Message = message,
                Type = NotificationType.Show,
                LinkText = linkText
            };

            Action fallback = () => { };
            // A null action falls back to a no-op, so a Show bar's LinkAction is not left null.
            // The link text is copied as given, so null or empty text just hides the link.
            notification.LinkAction = linkAction ?? fallback;
            return notification;
        }




        #endregion
    }
}
