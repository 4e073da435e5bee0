using System.Windows;
using belreren.Classes;

namespace belreren.Pages.Library
{
    /// <summary>
    /// A plain form with the account fields; edits a copy and writes it back on OK.
    /// </summary>
    public partial class AccountForm : Window
    {
        private AccountForm(Account copy)
        {
            InitializeComponent();
            DataContext = copy;
        }

        /// <summary>
        /// Shows the form for an account; returns true and updates the account when the user confirms.
        /// </summary>
        public static bool Edit(Account account, Window owner)
        {
            var copy = new Account();
            CopyFields(account, copy);
            var form = new AccountForm(copy) { Owner = owner };
            if (form.ShowDialog() != true)
                return false;
            CopyFields(copy, account);
            return true;
        }

        private static void CopyFields(Account from, Account to)
        {
            foreach (var property in typeof(Account).GetProperties())
                property.SetValue(to, property.GetValue(from));
        }

        private void OnOkClick(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
