using System;
using belreren.Classes;

namespace belreren.Events;

/// <summary>
/// The account a library tile or row stands for, and the control that raised the event (null for "show player").
/// </summary>
public class AccountEventArgs : EventArgs
{
    public AccountEventArgs(Account account, object control)
    {
        Account = account;
        Control = control;
    }

    public Account Account { get; }

    public object Control { get; }
}
