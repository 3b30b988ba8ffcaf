/*
 * These tests cover XPTabControl without a form. They check that selection follows adds, inserts
 * and removes, that PageClosing can cancel a close, that header clicks find the right tab, that
 * auto width follows the caption, that scrolling works, and that a fourth non-fixed page is
 * refused. The bool given with each page marks it fixed; fixed pages are hit-tested in
 * FixedHeaderContainer and the others in HeaderContainer. NewTabs creates the handle first so that
 * layout values are computed.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;
using Zalbemex.DbTools.Controls;

namespace Zalbemex.DbTools.Tests
{
    public class TabControlTests
    {
        /// <summary>
        /// CreateControl creates the window handle without showing anything, so page widths and
        /// positions exist for the assertions.
        /// </summary>
        private static XPTabControl NewTabs()
        {
            var tabs = new XPTabControl { Width = 600, Height = 300 };
            tabs.CreateControl();
            return tabs;
        }

        [Fact]
        public void SelectionFollowsAddsInsertsAndRemoves()
        {
            XPTabControl tabs = NewTabs();
            var changes = new List<XPTabPageChangeEventArgs>();
            // Records every selection change, so the PreviousPage of the last one can be checked
            // at the end.
            tabs.SelectedIndexChanged += ( s, e ) => changes.Add( e );

            var first = new XPTabPage( "Fixed", true, new Panel() ) { InternalPageIndex = 0 };
            tabs.TabPages.InsertAt( 0, first );
            // The first page put into an empty control is selected and its control made visible.
            Assert.Same( first, tabs.SelectedTabPage );
            Assert.True( first.Control.Visible );

            XPTabPage a = tabs.TabPages.Add( "A", false, new Panel() );
            XPTabPage b = tabs.TabPages.Add( "B", false, new Panel() );
            XPTabPage c = tabs.TabPages.Add( "C", false, new Panel() );
            // Each Add selects the newest page and hides the controls of the others.
            Assert.Same( c, tabs.SelectedTabPage );
            Assert.False( b.Control.Visible );
            // Only the three non-fixed pages count; the fixed page does not.
            Assert.Equal( 3, tabs.countPluginPages() );

            tabs.SelectedTabPage = b;
            var inserted = new XPTabPage( "Inserted", true, new Panel() ) { InternalPageIndex = 0 };
            // Inserting before the selected page shifts indexes but keeps the same page selected.
            tabs.TabPages.InsertAt( 0, inserted );
            Assert.Equal( 0, tabs.TabPages.IndexOf( inserted ) );
            Assert.Same( b, tabs.SelectedTabPage );

            var removed = new List<XPTabPage>();
            tabs.PageRemoved += ( s, e ) => removed.Add( e.TabPage );
            // Removal raises PageRemoved once and detaches the page's control.
            tabs.TabPages.Remove( b );
            Assert.Same( c, tabs.SelectedTabPage );   // the right neighbour
            Assert.Equal( new[] { b }, removed );
            Assert.Null( b.Control.Parent );

            tabs.TabPages.Remove( c );
            Assert.Same( a, tabs.SelectedTabPage );   // the last page, when there is no right neighbour
            Assert.Same( c, changes[changes.Count - 1].PreviousPage );
        }

        [Fact]
        public void ClosingCanBeCancelledAndOnlyRemovesPagesInTheCollection()
        {
            XPTabControl tabs = NewTabs();
            XPTabPage page = tabs.TabPages.Add( "A", false, new Panel() );
            bool cancel = true;
            var asked = new List<XPTabPage>();
            // Every close request is recorded, and the flag decides whether it is cancelled.
            tabs.PageClosing += ( s, e ) => { asked.Add( e.TabPage ); e.Cancel = cancel; };

            tabs.AskCanClosePage( page );
            Assert.Single( tabs.TabPages );

            cancel = false;
            tabs.AskCanClosePage( page );
            Assert.Empty( tabs.TabPages );
            // With no pages left, the selected index is -1.
            Assert.Equal( -1, tabs.SelectedIndex );

            // This page names the control as owner but was never added. It is still asked about,
            // yet closing it removes nothing.
            var outside = new XPTabPage( tabs, "Outside", null );
            tabs.AskCanClosePage( outside );
            Assert.Equal( new[] { page, page, outside }, asked );
        }

        [Fact]
        public void ClickAtATabFindsThatTab()
        {
            XPTabControl tabs = NewTabs();
            XPTabPage a = tabs.TabPages.Add( "Alpha", false, null );
            XPTabPage b = tabs.TabPages.Add( "Beta", false, null );
            XPTabPage fixedPage = tabs.TabPages.Add( "Fixed", true, null );

            // y is the middle of the header strip's height.
            int y = tabs.ItemSize.Height / 2;
            Assert.Same( a, tabs.HeaderContainer.GetPageAtCursor( new MouseEventArgs( MouseButtons.Left, 1, a.Left + 10, y, 0 ) ) );
            Assert.Same( b, tabs.HeaderContainer.GetPageAtCursor( new MouseEventArgs( MouseButtons.Left, 1, b.Left + 10, y, 0 ) ) );
            Assert.Same( fixedPage, tabs.FixedHeaderContainer.GetPageAtCursor( new MouseEventArgs( MouseButtons.Left, 1, tabs.LeftIndent + 5, y, 0 ) ) );
            // A point past the last tab's right edge hits no page.
            Assert.Null( tabs.HeaderContainer.GetPageAtCursor( new MouseEventArgs( MouseButtons.Left, 1, b.Left + b.Width + 50, y, 0 ) ) );
        }

        [Fact]
        public void AutoWidthGrowsWithTheCaption()
        {
            XPTabControl tabs = NewTabs();
            XPTabPage page = tabs.TabPages.Add( "Ab", false, null );
            int shortWidth = page.Width;
            int headerWidth = tabs.HeaderContainer.Width;

            // With the default AutoSize, a longer caption widens the tab.
            page.Text = "A much longer caption";
            Assert.True( page.Width > shortWidth );

            page.AutoSize = false;
            page.Width = 0;
            // With AutoSize off, a width of 0 falls back to ItemSize.Width.
            Assert.Equal( tabs.ItemSize.Width, page.Width );
        }

        [Fact]
        public void ScrollingToAPageMakesItTheFirstVisible()
        {
            XPTabControl tabs = NewTabs();
            // At 200 pixels wide, the three tabs overflow the header, so scrolling is needed.
            tabs.Width = 200;
            var pages = new List<XPTabPage>();
            for( int i = 0; i < 3; i++ )
                pages.Add( tabs.TabPages.Add( "Server tab " + i, false, null ) );

            tabs.FirstVisibleTabPage = pages[2];
            Assert.Same( pages[2], tabs.FirstVisibleTabPage );
            Assert.Equal( 0, pages[2].Left );
            // The header container is shifted left, by a negative offset, to bring the page to the
            // start.
            Assert.True( tabs.HeaderContainer.Left < 0 );

            tabs.HeaderContainer.Left -= 30;   // the page is partly hidden: a short scroll shows it
            tabs.FirstVisibleTabPage = pages[2];
            Assert.Equal( 0, pages[2].Left );

            // Scrolling back to the first page returns the container to offset 0.
            tabs.FirstVisibleTabPage = pages[0];
            Assert.Equal( 0, tabs.HeaderContainer.Left );
        }

        [Fact]
        public void AFourthServerTabIsRefusedWithTheWarning()
        {
            XPTabControl tabs = NewTabs();
            // One fixed page plus three server pages: the fixed page is not counted toward the
            // limit.
            tabs.TabPages.Add( "Fixed", true, null );
            for( int i = 0; i < 3; i++ )
                tabs.TabPages.Add( "Server " + i, false, null );
            var asked = new List<XPTabPage>();
            tabs.PageClosing += ( s, e ) => asked.Add( e.TabPage );

            List<string> shown = Dialogs.CloseWhenShown( "Server Max reached", DialogResult.OK );
            XPTabPage refused = tabs.TabPages.Add( "Server 3", false, new Panel() );

            // Add returns null, the count stays at four, and PageClosing is raised once, for the
            // refused page.
            Assert.Null( refused );
            Assert.Equal( new[] { "Server Max reached" }, shown );
            Assert.Equal( 4, tabs.TabPages.Count );
            Assert.Equal( "Server 3", Assert.Single( asked ).Text );
        }
    }
}
