/*
 * Declares the callback signature for account events, passing sender and AccountEventArgs.
 */
namespace belreren.Events;

public delegate void AccountEventHandler(object sender, AccountEventArgs e);
