/*
 * Adapts an event with any argument type to a command: OnCompleted is subscribed as the handler,
 * and it runs the command only when CanExecute allows.
 */
using System.Windows.Input;

namespace Thinktecture.UIAnnotations.Behaviors
{
    public class GenericHandler<TEventArgs>
    {
        private ICommand _command;
        private object _commandParams;

        public GenericHandler(ICommand command, object commandParams)
        {
            _command = command;
            _commandParams = commandParams;
        }

        public void OnCompleted(object sender, TEventArgs e)
        {
            // When no parameter was given, the event's sender becomes the command parameter.
            var param = _commandParams ?? sender;

            if (this._command.CanExecute(param))
                this._command.Execute(param);
        }
    }
}
