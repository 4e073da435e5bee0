/*
 * Shows one account as a tile. The constructor copies the account's name into the bindable
 * AccountName. Only when an account is given, it also loads two storyboards and hooks hover
 * handlers on GridBox that slide DetailsBorder open or shut and fade AccImage. Setting
 * AccountPoster swaps which of PosterImage and PathAccount is visible. Mouse-up handlers forward
 * clicks to OnRemoveClick, OnEditClick and OnShowPlayerClick with the held account, and a
 * size-change handler rescales the inner parts from the new size.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using belreren.Classes;
using belreren.Events;

namespace belreren.Pages.Library
{
    public partial class AccountInLibrary : UserControl,INotifyPropertyChanged
    {
        private readonly Storyboard _opacityDownAccount;
        private readonly Storyboard _opacityUp;
        private string _accountName;
        private ImageSource _accountPoster;
        private Account _acc;
        /// <summary>
        /// The parameterless constructor passes null, so a control made this way gets no
        /// storyboards, no account name and no hover behaviour.
        /// </summary>
        public AccountInLibrary():this(null)
        {
        }


        public AccountInLibrary(Account account)
        {
            InitializeComponent();
            // Storyboards and hover handlers are set up only in this branch. With a null account,
            // _opacityDownAccount and _opacityUp stay null and the handlers that would call Begin
            // on them are never attached.
            if (account!=null)
            {
                _opacityDownAccount = (Storyboard)FindResource("OpacityDownAccount");
                _opacityUp = (Storyboard)FindResource("OpacityUp");

                _acc = account;

                AccountName = account.Name;
                // On enter the details panel grows before the fade-down storyboard starts on
                // AccImage; on leave it shrinks and the fade-up storyboard runs.
                GridBox.MouseEnter += (s, ev) =>
                {
                  
                    Show();
                    _opacityDownAccount.Begin(AccImage);
                };

                GridBox.MouseLeave += (s, ev) =>
                {
                   
                    Hide();
                    _opacityUp.Begin(AccImage);
                };
            }
        }

        public event AccountEventHandler OnRemoveClick;
        public event AccountEventHandler OnEditClick;
        public event AccountEventHandler OnShowPlayerClick;
        public string AccountName
        {
            get => _accountName;
            set
            {
                _accountName = value;
                RaisePropertyChanged("AccountName");
            }
        }

        /// <summary>
        /// Setting Acc replaces the account used by the click events and ToString, but it doesn't
        /// update AccountName or raise PropertyChanged.
        /// </summary>
        public Account Acc
        {
            get => _acc;
            set => _acc = value;
        }

        public ImageSource AccountPoster
        {
            get => _accountPoster;
            set
            {
                _accountPoster = value;

                // A null poster falls back to the vector path, so after each set exactly one of
                // PathAccount and PosterImage is visible.
                if (_accountPoster != null)
                {
                    PathAccount.Visibility = Visibility.Hidden;
                    PosterImage.Visibility = Visibility.Visible;
                }
                else
                {
                    PosterImage.Visibility = Visibility.Hidden;
                    PathAccount.Visibility = Visibility.Visible;
                }

                RaisePropertyChanged("AccountPoster");
            }
        }

        private void Show()
        {

            // Animates DetailsBorder to a sixth of the control's Height over 500 ms, so with
            // Height 300 it opens to 50; equal acceleration and deceleration ratios make it ease
            // in and out.
            DoubleAnimation animation = new DoubleAnimation((Height / 6), new Duration(TimeSpan.FromMilliseconds(500)));
            animation.AccelerationRatio = animation.DecelerationRatio = 0.5;
            DetailsBorder.BeginAnimation(HeightProperty, animation);

        }

        private void Hide()
        {
            // Closing runs faster than opening, taking 200 ms back to height 0.
            DoubleAnimation animation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(200)));
            animation.AccelerationRatio = animation.DecelerationRatio = 0.5;

            DetailsBorder.BeginAnimation(HeightProperty, animation);
        }

        private void AccountInLibrary_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size follows e.NewSize. For 200 by 250, the path becomes 155 by 200, the name
            // font 20, both icons 50 high, and the edit icon's right margin 50. RemovePath becomes
            // about 27.8 high by 30.8 wide and EditPath about 27.8 by 24.1.
            var s = e.NewSize;
            PathAccount.Width = s.Width - 45;
            PathAccount.Height = s.Height - 50;

            BlockName.FontSize = s.Width / 10;
            RemoveIcon.Height = s.Height / 5;
            EditIcon.Height = s.Height / 5;

            EditIcon.Margin = new Thickness(0, 0, s.Width / 4, 0);
            RemovePath.Height = s.Height / 9;
            RemovePath.Width = s.Width / 6.5;

            EditPath.Height = s.Height / 9;
            EditPath.Width = s.Width / 8.3;

        }

        /// <summary>
        /// Remove and edit pass this control as the second argument, so a handler can find the tile
        /// that raised the click.
        /// </summary>
        private void RemoveIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnRemoveClick?.Invoke(sender,new AccountEventArgs(_acc, this));
        }

        private void EditIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnEditClick?.Invoke(sender, new AccountEventArgs(_acc, this));
        }

        /// <summary>
        /// The show-player click passes null in place of the control.
        /// </summary>
        private void GridAccount_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnShowPlayerClick?.Invoke(sender, new AccountEventArgs(_acc, null));
        }

        public override string ToString()
        {
            return _acc.Name;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


    }
}
