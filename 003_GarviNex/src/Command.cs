/*
 * Wraps a delegate pair as an ICommand for UI bindings: Execute passes its parameter to the
 * action, and CanExecute asks the predicate with that same parameter.
 */
using System;
using Avalonia.Metadata;

namespace GarviNex
{
    using System;
    using System.Windows.Input;
    using System.Windows;
    using Avalonia.Automation.Peers;

    public class Command : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        private Action<Object?> handler = o => { };
        private Func<Object?, bool> canExecuteHandler = A => false;

        public Command(Action<Object?> handler)
        {
            this.handler = handler;
            // Without a predicate, the command reports itself executable for any parameter,
            // including null.
            this.canExecuteHandler = O => true;
            this.CanExecuteChanged += (sender, e) => { };
        }

        public Command(Action<Object?> handler, Func<Object?, bool> canExecuteHandler)
        {
            this.handler = handler;
            // The predicate is stored as given and called on every CanExecute query.
            this.canExecuteHandler = canExecuteHandler;
        }

        public bool CanExecute(Object? parameter) =>
            canExecuteHandler(parameter);

        public void Execute(Object? sender)
        {
            // A binding without a command parameter passes null, which the handler receives too.
            this.handler(sender);

        }
    }
}
