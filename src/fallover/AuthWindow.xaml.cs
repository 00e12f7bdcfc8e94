/*
 * Checks a password against a selected CPU module by hashing it with PasswordManager, sending
 * "check password <hash>" through the pcap handler and waiting for a reply or a timeout. Accept
 * subscribes to the handler's answer and timeout events, awaits a TaskCompletionSource that either
 * handler completes, then unsubscribes and reads the stored reply text. On "ok" the hash becomes
 * the CPU's Prefix and the dialog closes with true; any other outcome clears Prefix. cpu and
 * pcapHandler must be assigned before Accept runs.
 */
using MK500IODevices;
using StaticNames;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace fallover
{
    /// <summary>
    /// Interaction logic for AuthWindow.xaml
    /// </summary>
    public partial class AuthWindow : Window
    {
        LogWriter logger;
        public CPU50x_LLDPDevice cpu { get; set; }
        private int triesCnt { get; set; }
        public SharpPcapHandler pcapHandler { get; set; } = null;
        private string password = string.Empty;
        private string message = string.Empty;
        /// <summary>
        /// Completed by AnswerReceivedHandler or TimeoutHandler; a new one is made for each Accept
        /// call, and TrySetResult lets a second completion be ignored.
        /// </summary>
        private TaskCompletionSource<bool> waitingForAnswerTCS;
        public AuthWindow()
        {
            logger = LogWriter.SingletonPoint;
            InitializeComponent();
            PreviewKeyDown += HandleKeyPressed;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            PasswordField.Focus();
        }
        private void HandleKeyPressed(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    Accept();
                    break;
                case Key.Escape:
                    Close();
                    break;
            }
        }
        /// <summary>
        /// Lets a WinForms form own this WPF window through its native handle.
        /// </summary>
        public void SetOwner(System.Windows.Forms.Form ownerForm)
        {
            var windowInteropHelper = new WindowInteropHelper(this);
            windowInteropHelper.Owner = ownerForm.Handle;
        }
        private async void Accept()
        {
            // Reset so a timeout or an unrelated reply leaves message empty and falls through to
            // the final else branch.
            message = string.Empty;
            string passwordHash = PasswordManager.HashValue(cpu, password);
            waitingForAnswerTCS = new TaskCompletionSource<bool>();
            pcapHandler.RequestEnqueue(cpu, "check password " + passwordHash, OthersParameters.ANSWER_TIMEOUT);
            pcapHandler.onCPU501AnswerReceived += AnswerReceivedHandler;
            pcapHandler.TimeIsUp += TimeoutHandler;
            // Awaiting keeps the UI responsive while the module answers.
            await waitingForAnswerTCS.Task;
            pcapHandler.onCPU501AnswerReceived -= AnswerReceivedHandler;
            pcapHandler.TimeIsUp -= TimeoutHandler;
            // The reply text is matched by substring, so "ok" is tested before "fail".
            if (message.Contains("ok"))
            {
                cpu.Prefix = passwordHash;
                DialogResult = true;
            }
            else if (message.Contains("fail"))
            {
                cpu.Prefix = "";
                StatusBarTextBlock.Text = "Неверный пароль.";
            } 
            else
            {
                cpu.Prefix = "";
                logger.LogWrite(LogWriter.logLevel.None, "auth: answer received but conditions are not met.");
            }
        }
        private void AcceptPassword_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }
        private void AnswerReceivedHandler(object sender, string key)
        {
            // Only a reply to the password request supplies message; any other reply completes the
            // wait with message still empty.
            if (cpu.lastRequest.Contains("check password "))
            {
                message = cpu.lastResponseFull;
                waitingForAnswerTCS?.TrySetResult(true);
            } else
            {
                waitingForAnswerTCS?.TrySetResult(false);
            }
        }
        private void TimeoutHandler(object sender, EventArgs e)
        {
            logger.LogWrite(LogWriter.logLevel.None, "auth: time is out");
            // Dispatcher.Invoke runs the status update on the window's UI thread.
            Dispatcher.Invoke(() => StatusBarTextBlock.Text = "Нет ответа от модуля.");
            waitingForAnswerTCS?.TrySetResult(true);
        }
        private void PasswordField_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The masked and unmasked fields both write to the same password field, so whichever
            // field is visible is the one used.
            password = ((PasswordBox)sender).Password;
            AcceptPassword.IsEnabled = !string.IsNullOrEmpty(password);
        }


        private void PasswordFieldUnmasked_TextChanged(object sender, TextChangedEventArgs e)
        {
            password = ((TextBox)sender).Text;
            AcceptPassword.IsEnabled = !string.IsNullOrEmpty(password);
        }

        private void UnmaskPassword_Checked(object sender, RoutedEventArgs e)
        {
            // Copies the current value into the field being shown, so toggling never loses typed
            // text.
            PasswordFieldUnmasked.Text = password;
            PasswordFieldUnmasked.Visibility = Visibility.Visible; 
            PasswordFieldUnmasked.Focus();
        }

        private void UnmaskPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            PasswordField.Password = password;
            PasswordFieldUnmasked.Visibility = Visibility.Hidden;
            PasswordField.Focus();
        }
    }
}
