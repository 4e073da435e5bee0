/*
 * Asks for the PIN in a page overlay pushed onto the player page. Show awaits the dialog's
 * TaskCompletionSource and pops the page once it completes. OK or Return compares the typed
 * password with the PIN, giving Ok on a match and No otherwise; Cancel or Escape gives Cancel.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using belreren.Controls.MessageBox;

namespace belreren.Pages.Other
{
    /// <summary>
    /// Asks for the configured PIN on top of the player page.
    /// </summary>
    public class PinDialog : Page
    {
        private readonly PasswordBox pinBox = new PasswordBox { Width = 160, Margin = new Thickness(0, 6, 0, 6) };
        /// <summary>
        /// TrySetResult completes this once, so only the first answer counts and later clicks or
        /// keys are ignored.
        /// </summary>
        private readonly TaskCompletionSource<MsgBoxResult> result = new TaskCompletionSource<MsgBoxResult>();
        private readonly string pin;

        private PinDialog(string pin)
        {
            this.pin = pin;
            // A black background with alpha 0x99 lets the player stay visible through the overlay.
            Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0));
            var ok = new Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(0, 0, 10, 0) };
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 75 };
            // A wrong PIN gives No rather than Cancel, so the caller can tell a mistake from
            // giving up.
            ok.Click += (s, e) => Answer(pinBox.Password == this.pin ? MsgBoxResult.Ok : MsgBoxResult.No);
            cancel.Click += (s, e) => Answer(MsgBoxResult.Cancel);
            pinBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return)
                    Answer(pinBox.Password == this.pin ? MsgBoxResult.Ok : MsgBoxResult.No);
                else if (e.Key == Key.Escape)
                    Answer(MsgBoxResult.Cancel);
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = "PIN", Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(pinBox);
            panel.Children.Add(buttons);
            Content = panel;
            // Focusing the box on Loaded lets the PIN be typed straight away.
            Loaded += (s, e) => pinBox.Focus();
        }

        public static async Task<MsgBoxResult> Show(string pin, PlayerPages.PlayerPage owner)
        {
            var dialog = new PinDialog(pin);
            owner.PushPage(dialog);
            // The page stays pushed until an answer is given; nothing else completes this task.
            var answer = await dialog.result.Task;
            owner.PopPage();
            return answer;
        }

        private void Answer(MsgBoxResult answer) => result.TrySetResult(answer);
    }
}
