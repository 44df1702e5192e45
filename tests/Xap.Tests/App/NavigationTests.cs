/*
 * Drives Shell through the static Nav.Service with pages that count how often they are shown and
 * left, and that can refuse navigation. The View stub gives the shell no synchronization context
 * and closes without doing anything. Each test closes its shell in a finally block. The data-view
 * tests install FakeDatabase, and then Shell's data-view hotlinks are read from that fake's saved
 * items. The "App" collection keeps these tests from running in parallel with the settings tests,
 * which also touch the shared static state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valmebex.Data;
using Xap.Application;
using Xap.Application.Pages;
using Xunit;

namespace Xap.Tests.App
{
    [Collection("App")]
    public class NavigationTests
    {
        internal sealed class View : IShellView
        {
            public SynchronizationContext Context
            {
                get { return null; }
            }

            public void Close()
            {
            }
        }

        /// <summary>
        /// PreNavigate answers with Allowed. Shown and Left count the calls to OnNavigateTo and
        /// OnNavigateAway.
        /// </summary>
        private sealed class TestedPage : Page
        {
            public bool Allowed = true;
            public int Shown, Left;

            public override bool PreNavigate()
            {
                return Allowed;
            }

            public override void OnNavigateTo()
            {
                Shown++;
            }

            public override void OnNavigateAway()
            {
                Left++;
            }
        }

        [Fact]
        public void ShellFollowsForwardAndBackNavigation()
        {
            var shell = new Shell(new View());
            try
            {
                TestedPage a = new TestedPage(), b = new TestedPage(), c = new TestedPage();
                // Nav.Service is shared between tests, so history left by earlier ones is cleared
                // first.
                Nav.Service.ClearHistory();

                // The second argument true keeps the page in the history. After navigating to a
                // and then b, a has been left once and can be returned to.
                Nav.Service.NavigateTo(a, true);
                Nav.Service.NavigateTo(b, true);
                Assert.Same(b, shell.CurrentPage);
                Assert.Same(a, shell.PreviousPage);
                Assert.Equal(1, a.Left);
                Assert.True(shell.NavigateBackCommand.CanExecute(null));

                // A page not kept in the history is left out when going back.
                Nav.Service.NavigateTo(c);
                shell.NavigateBackCommand.Execute(null);
                Assert.Same(b, shell.CurrentPage);
                // b is shown for the second time: once on the first visit, and again when going
                // back skips c.
                Assert.Equal(2, b.Shown);

                shell.NavigateBackCommand.Execute(null);
                Assert.Same(a, shell.CurrentPage);
                Assert.Same(a, Nav.Service.CurrentItem);
                // Returning to the first page leaves nothing behind it in the history.
                Assert.False(Nav.Service.HasHistory);
            }
            finally
            {
                shell.Close();
            }
        }

        [Fact]
        public void ClearedHistoryAndRefusingPagesStopNavigation()
        {
            var shell = new Shell(new View());
            try
            {
                TestedPage a = new TestedPage(), b = new TestedPage(), refusing = new TestedPage { Allowed = false };
                Nav.Service.NavigateTo(a, true);
                // Clearing the history after a means b has nothing to go back to.
                Nav.Service.ClearHistory();
                Nav.Service.NavigateTo(b, true);
                Assert.False(Nav.Service.HasHistory);

                // Going back with an empty history leaves b current. Navigation to the refusing
                // page does not take place either, so it is never shown.
                Nav.Service.NavigateBack();
                Nav.Service.NavigateTo(refusing, true);

                Assert.Same(b, shell.CurrentPage);
                Assert.Equal(0, refusing.Shown);
                Assert.False(Nav.Service.HasHistory);
            }
            finally
            {
                shell.Close();
            }
        }

        [Fact]
        public void ShellListsTheNewestFiveDataViewsThatHaveFunctions()
        {
            // Eight data views with IDs 1 to 8 are seeded. All but view 8 have one function, and
            // view 8 has an empty function list.
            using (var db = new FakeDatabase().Install())
            {
                for (int id = 1; id <= 8; id++)
                    db.Saved.Add(new DView { ID = id, IncludedLoggingFunctions = id == 8 ? new List<LoggingFunction>()
                        : new List<LoggingFunction> { new LoggingFunction(DataTypeEnum.Pressure, UnitsEnum.Metres, "1", ReadingsTypeEnum.Normalised) } });

                var shell = new Shell(new View());
                try
                {
                    // The shell loads its hotlinks in the background. This polls every 100 ms for
                    // up to 10 s until loading has ended and at least five hotlinks exist.
                    for (int i = 0; i < 100 && (shell.IsGettingDataViews || shell.DataViewHotlinks.Count < 5); i++)
                        Thread.Sleep(100);

                    // View 8 is left out for having no functions. The five highest remaining IDs
                    // come newest first: 7, 6, 5, 4, 3.
                    Assert.Equal(new long[] { 7, 6, 5, 4, 3 }, shell.DataViewHotlinks.Select(h => h.DataView.ID));
                }
                finally
                {
                    shell.Close();
                }
            }
        }

        // The hotlink of a data view made this session (posted as new) is listed and closes.
        [Fact]
        public void NewDataViewsHotlinkCloses()
        {
            // Nothing is saved, so the only hotlink can come from the posted view.
            using (new FakeDatabase().Install())
            {
                var shell = new Shell(new View());
                try
                {
                    var view = new DView { IncludedLoggingFunctions = new List<LoggingFunction> { new LoggingFunction(DataTypeEnum.Pressure, UnitsEnum.Metres, "1", ReadingsTypeEnum.Normalised) } };
                    Valmebex.MVVM.Messaging.Mediator.PostMessage(MessageKeys.NewDataView, view);
                    // The hotlink is already present straight after the post, with no waiting.
                    var hotlink = Assert.Single(shell.DataViewHotlinks);
                    hotlink.CloseCommand.Execute(null);
                    // Closing may take effect later, so this polls every 50 ms for up to 5 s.
                    for (int i = 0; i < 100 && shell.DataViewHotlinks.Any(); i++)
                        Thread.Sleep(50);
                    Assert.Empty(shell.DataViewHotlinks);
                }
                finally
                {
                    shell.Close();
                }
            }
        }
    }
}
