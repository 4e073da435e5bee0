/*
 * Lists one account as a row with the same three click events as the tile version. Mouse-up
 * handlers on the remove icon, the edit icon and the left grid raise OnRemoveClick, OnEditClick or
 * OnShowPlayerClick with the account held in Acc. AccountName is set separately from Acc and
 * raises PropertyChanged for binding, while the constructor only builds the XAML parts.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using belreren.Classes;
using belreren.Events;

namespace belreren.Pages.Library
{
    public partial class AccountInLibraryList : UserControl, INotifyPropertyChanged
    {
        private string _accountName;
        private Account _acc;

        public AccountInLibraryList()
        {
            InitializeComponent();
        }

        public event AccountEventHandler OnRemoveClick;
        public event AccountEventHandler OnEditClick;
        public event AccountEventHandler OnShowPlayerClick;
        public Account Acc
        {
            get => _acc;
            set => _acc = value;
        }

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
        /// Remove and edit send this row along with the account, while the show-player click on
        /// GridLeft sends null in its place.
        /// </summary>
        private void RemoveIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnRemoveClick?.Invoke(sender, new AccountEventArgs(_acc, this));
        }

        private void EditIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnEditClick?.Invoke(sender, new AccountEventArgs(_acc, this));
        }

        private void GridLeft_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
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
