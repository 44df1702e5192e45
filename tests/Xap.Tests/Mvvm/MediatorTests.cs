/*
 * Checks how Mediator routes posted messages. A key is told apart by both its enum type and its
 * value. A view-model sink marked with MediatorMessageSink is chosen by the type of the posted
 * argument. An action given to Register hears only posts of its key without an argument, and
 * closed or disposed view models receive nothing. A Listener hears messages as soon as it is
 * constructed.
 */
using System;
using System.Collections.Generic;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Xunit;

namespace Xap.Tests.Mvvm
{
    public class MediatorTests
    {
        // Both start at 0, like MessageKeys and ProgrammingMessageKeys.
        enum AppKeys { Data, Closing }
        enum PageKeys { Units }

        class DataArgs { }
        class OtherArgs { }
        class UnitArgs : EventArgs { }

        class Listener : ViewModel
        {
            public readonly List<string> Heard = new List<string>();
            public Listener Victim;

            [MediatorMessageSink(AppKeys.Data)]
            public void OnData(DataArgs a) { Heard.Add("data"); if (Victim != null) Victim.Close(); }

            [MediatorMessageSink(AppKeys.Data)]
            public void OnOther(OtherArgs a) { Heard.Add("other"); }

            /// <summary>
            /// ParameterType narrows this sink to UnitArgs, although the method itself accepts any
            /// EventArgs.
            /// </summary>
            [MediatorMessageSink(PageKeys.Units, ParameterType = typeof(UnitArgs))]
            public void OnUnits(EventArgs a) { Heard.Add("units"); }
        }

        [Fact]
        public void KeyIsValueAndTypeAndSinkIsChosenByParameterType()
        {
            var vm = new Listener();

            Mediator.PostMessage(AppKeys.Data, new DataArgs());
            Mediator.PostMessage(AppKeys.Data, (object)new OtherArgs());
            Mediator.PostMessage(AppKeys.Data, "text");
            Mediator.PostMessage<DataArgs>(AppKeys.Data, null);
            // DataArgs reaches OnData and OtherArgs reaches OnOther, even when posted as object; a
            // string matches no sink. A null posted as DataArgs still reaches OnData, so the
            // generic type argument picks the sink when there is no value.
            Assert.Equal(new[] { "data", "other", "data" }, vm.Heard);

            vm.Heard.Clear();
            // PageKeys.Units is 0 like AppKeys.Data: only the PageKeys sink hears it, and only an
            // argument of its attribute's ParameterType.
            Mediator.PostMessage(PageKeys.Units, new DataArgs());
            Mediator.PostMessage(PageKeys.Units, EventArgs.Empty);
            Mediator.PostMessage(PageKeys.Units, new UnitArgs());
            // Only UnitArgs reaches OnUnits: DataArgs is the wrong type, and a plain EventArgs is
            // turned away by the ParameterType.
            Assert.Equal(new[] { "units" }, vm.Heard);
        }

        [Fact]
        public void RegisteredActionHearsOnlyItsKeyWithoutArgument()
        {
            int calls = 0;
            Mediator.Register(AppKeys.Closing, () => calls++);

            Mediator.PostMessage(AppKeys.Closing);
            Mediator.PostMessage(AppKeys.Closing, new DataArgs());
            Mediator.PostMessage(PageKeys.Units);
            // A post with an argument, or of an equal value from another enum type, does not call
            // the action.
            Assert.Equal(1, calls);
        }

        [Fact]
        public void ClosedOrDisposedViewModelReceivesNothing()
        {
            var closed = new Listener();
            var disposed = new Listener();
            // closer is registered before victim and closes it while the message is being
            // delivered.
            var closer = new Listener();
            var victim = new Listener();
            closer.Victim = victim;

            closed.Close();
            disposed.Dispose();
            Mediator.PostMessage(AppKeys.Data, new DataArgs());

            Assert.Empty(closed.Heard);
            Assert.Empty(disposed.Heard);
            Assert.Empty(victim.Heard);
            // victim, registered after closer, is closed by closer's sink during the same post and
            // is therefore skipped.
            Assert.Equal(new[] { "data" }, closer.Heard);
        }
    }
}
