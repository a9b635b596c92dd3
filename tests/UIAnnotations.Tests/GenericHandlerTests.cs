/*
 * Checks how GenericHandler reacts to a raised event. OnCompleted asks the command's CanExecute
 * with the parameter. It runs Execute with that parameter only when CanExecute returns true, and
 * it uses the sender when no parameter was given. Each test builds a DelegateCommand whose execute
 * step records its argument in _executed.
 */
using System;
using System.Collections.Generic;
using Thinktecture.UIAnnotations;
using Thinktecture.UIAnnotations.Behaviors;
using Xunit;

namespace UIAnnotations.Tests
{
    /// <summary>
    /// GenericHandler is what CommandBehavior hooks to an event; it runs the command when the
    /// event is raised.
    /// </summary>
    public class GenericHandlerTests
    {
        /// <summary>
        /// Collects each parameter Execute receives; xUnit creates a new instance for every test,
        /// so the list starts empty each time.
        /// </summary>
        private readonly List<object> _executed = new List<object>();

        private DelegateCommand CommandThatAllows(Predicate<object> canExecute)
        {
            return new DelegateCommand(canExecute, p => _executed.Add(p));
        }

        [Fact]
        public void RunsTheCommandWithItsParameterWhenCanExecuteAgrees()
        {
            object checkedParameter = null;
            // checkedParameter shows that CanExecute saw the same "param" that Execute then
            // received.
            var handler = new GenericHandler<EventArgs>(CommandThatAllows(p => { checkedParameter = p; return true; }), "param");

            handler.OnCompleted(this, EventArgs.Empty);

            Assert.Equal(new object[] { "param" }, _executed);
            Assert.Equal("param", checkedParameter);
        }

        [Fact]
        public void DoesNotRunTheCommandWhenCanExecuteRefuses()
        {
            var handler = new GenericHandler<EventArgs>(CommandThatAllows(p => false), "param");

            handler.OnCompleted(this, EventArgs.Empty);

            Assert.Empty(_executed);
        }

        [Fact]
        public void WithoutParametersTheSenderBecomesTheParameter()
        {
            var sender = new object();
            // The predicate is true only for this sender, so a recorded run proves the null
            // parameter was replaced by the sender.
            var handler = new GenericHandler<EventArgs>(CommandThatAllows(p => p == sender), null);

            handler.OnCompleted(sender, EventArgs.Empty);

            Assert.Same(sender, Assert.Single(_executed));
        }
    }
}
