/*
 * Builds a tab strip out of plain panels. A header row docked at the top holds the fixed header,
 * then a clipping strip panel containing the movable header, then two square scroll buttons. The
 * content panel fills the rest. Adding a page to the collection, or changing ItemSize, ImageList,
 * the spacings or LeftIndent, goes through RecalculateHeaderContainers: it measures the pages,
 * calls LayoutHeaders to place the panels, and refreshes both headers. Selecting a page moves its
 * Control into the content panel and hides the previous one. Closing goes through AskCanClosePage
 * and the PageClosing event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalbemex.DbTools.Controls
{
  /// <summary>
  /// Tab control with two header rows side by side: the fixed pages from LeftIndent, then the
  /// movable (plug-in) pages in a clipped strip scrolled by the arrow buttons. The selected page's
  /// Control fills the area below the headers.
  /// </summary>
  public class XPTabControl : Control
  {
    private XPTabPageCollection	_pages;
    /// <summary>
    /// -1 means nothing is selected. SelectedTabPage also yields null for any index outside
    /// 0..Count-1.
    /// </summary>
    private int					_selectedIndex		= -1;
    /// <summary>
    /// The page whose Control is currently visible. It is compared with the page at the new index
    /// to detect a real change.
    /// </summary>
    private XPTabPage			_shownPage;
    private XPTabControlHeader	_fixedHeader;
    private XPTabControlHeader	_header;
    private Panel				_headerRow			= new Panel();
    private Panel				_headerStrip		= new Panel();
    private Panel				_content			= new Panel();
    private Button				_btnLeft			= new Button();
    private Button				_btnRight			= new Button();
    private Size				_itemSize			= new Size(100, 20);
    private ImageList			_imageList;
    private int					_distFixed			= 2;
    /// <summary>
    /// Added once per movable page in the width sum. The negative value makes neighbouring movable
    /// tabs overlap by 8 pixels.
    /// </summary>
    private int					_distMovable		= -8;
    private int					_leftIndent			= 3;
    private ContextMenuStrip	_pageMenu;

    public event EventHandler<XPTabPageChangeEventArgs>	SelectedIndexChanged;
    public event EventHandler<XPTabPageEventArgs>		PageClicked;
    public event EventHandler<XPTabPageEventArgs>		PageRemoved;
    public event EventHandler<XPTabPageCancelEventArgs>	PageClosing;

    public XPTabControl()
    {
      _pages			= new XPTabPageCollection(this);
      _fixedHeader	= new XPTabControlHeader(this, true);
      _header			= new XPTabControlHeader(this, false);
      _btnLeft.Text	= "<";
      _btnRight.Text	= ">";
      // Mono paints a button's text only where its line fits inside the border: at the header's
      // height that takes the padding of -1.
      _btnLeft.Padding	= _btnRight.Padding	= new Padding(-1);
      _btnLeft.Click	+= delegate { ScrollHeader(-1); };
      _btnRight.Click	+= delegate { ScrollHeader(1); };
      _headerStrip.Controls.Add(_header);
      _headerRow.Controls.AddRange(new Control[] { _fixedHeader, _headerStrip, _btnLeft, _btnRight });
      _headerRow.Dock	= DockStyle.Top;
      _content.Dock	= DockStyle.Fill;
      Controls.Add(_content);
      // The content panel is added first and the header row last, so the row docks to the top
      // first and the content fills only what remains.
      Controls.Add(_headerRow);
      // Places the header panels at zero width until pages are added.
      LayoutHeaders(0, 0);
    }

    public XPTabPageCollection TabPages
    {
      get { return _pages; }
    }

    public int SelectedIndex
    {
      get { return _selectedIndex; }
      // Always re-runs the selection handling: the page at the index may have changed even when
      // the index did not.
      set {
        _selectedIndex	= value;
        XPTabPage page	= SelectedTabPage;
        // The event fires only when a different page ends up shown. Setting the same index again
        // only repaints the headers.
        if(page != _shownPage) {
          XPTabPage prev	= _shownPage;
          _shownPage		= page;
          if(prev != null && prev.Control != null)
            prev.Control.Visible	= false;
          if(page != null && page.Control != null) {
            // A page's Control is parented to the content panel on its first selection and is then
            // just toggled visible.
            if(page.Control.Parent != _content) {
              page.Control.Dock	= DockStyle.Fill;
              _content.Controls.Add(page.Control);
            }
            page.Control.Visible	= true;
            page.Control.BringToFront();
          }
          if(SelectedIndexChanged != null)
            SelectedIndexChanged(this, new XPTabPageChangeEventArgs(prev, page));
        }
        _fixedHeader.Refresh();
        _header.Refresh();
      }
    }

    public XPTabPage SelectedTabPage
    {
      get {
        if(_selectedIndex >= 0 && _selectedIndex < _pages.Count)
          return _pages[_selectedIndex];
        return null;
      }
      // A page not in the collection gives index -1. That clears the selection and hides the shown
      // page.
      set { SelectedIndex	= _pages.IndexOf(value); }
    }

    public XPTabPage FirstVisibleTabPage
    {
      get { return _header.FirstVisiblePage; }
      set { _header.FirstVisiblePage	= value; }
    }

    public Size ItemSize
    {
      get { return _itemSize; }
      set { _itemSize = value; RecalculateHeaderContainers(); }
    }

    public ImageList ImageList
    {
      get { return _imageList; }
      set { _imageList = value; RecalculateHeaderContainers(); }
    }

    public int DistBetweenFixedPages
    {
      get { return _distFixed; }
      set { _distFixed = value; RecalculateHeaderContainers(); }
    }

    public int DistBetweenMovablePages
    {
      get { return _distMovable; }
      set { _distMovable = value; RecalculateHeaderContainers(); }
    }

    public int LeftIndent
    {
      get { return _leftIndent; }
      set { _leftIndent = value; RecalculateHeaderContainers(); }
    }

    public ContextMenuStrip PageContextMenuStrip
    {
      get { return _pageMenu; }
      set { _pageMenu = value; }
    }

    internal XPTabControlHeader FixedHeaderContainer
    {
      get { return _fixedHeader; }
    }

    internal XPTabControlHeader HeaderContainer
    {
      get { return _header; }
    }

    /// <summary>
    /// The movable pages are the plug-in pages that the collection's page limit counts.
    /// </summary>
    public int countPluginPages()
    {
      int count	= 0;
      for(int i = 0; i < _pages.Count; i++)
        if(!_pages[i].Fixed)
          count++;
      return count;
    }

    /// <summary>
    /// Asks the listeners whether the page may close; it is removed only when nobody cancelled
    /// and it is in the collection.
    /// </summary>
    public void AskCanClosePage(XPTabPage page)
    {
      XPTabPageCancelEventArgs e	= new XPTabPageCancelEventArgs(page);
      if(PageClosing != null)
        PageClosing(this, e);
      if(!e.Cancel && _pages.IndexOf(page) > -1)
        _pages.Remove(page);
    }

    /// <summary>
    /// Called by the headers when a page is clicked with the left mouse button.
    /// </summary>
    internal void OnPageLeftMouseButtonClicked(XPTabPage page)
    {
      if(PageClicked != null)
        PageClicked(this, new XPTabPageEventArgs(page));
    }

    internal void OnPageRemoved(XPTabPage page)
    {
      // Detaches the page's Control only if the selection moved it into the content panel.
      if(page.Control != null && page.Control.Parent == _content)
        _content.Controls.Remove(page.Control);
      if(PageRemoved != null)
        PageRemoved(this, new XPTabPageEventArgs(page));
    }

    /// <summary>
    /// Sizes both header rows from the widths of their pages and repaints them.
    /// </summary>
    internal void RecalculateHeaderContainers()
    {
      // Example: fixed pages 80 and 60 wide with DistBetweenFixedPages 2 and LeftIndent 3 give
      // 82+62+3 = 147. One movable page 100 wide gives 2+100-8 = 94, plus the item height 20, so
      // 114.
      int fixedWidth	= 0;
      int movableWidth	= _distFixed;
      for(int i = 0; i < _pages.Count; i++) {
        if(_pages[i].Fixed)
          fixedWidth	+= _pages[i].Width + _distFixed;
        else
          movableWidth	+= _pages[i].Width + _distMovable;
      }
      // The indent applies only when there is a fixed page, so with none the fixed header is 0
      // wide.
      if(fixedWidth > 0)
        fixedWidth	+= _leftIndent;
      LayoutHeaders(fixedWidth, movableWidth + _itemSize.Height);
      _fixedHeader.Refresh();
      _header.Refresh();
    }

    internal void RefreshButtonStates()
    {
      // Left is enabled once the movable header is scrolled to a negative offset. Right is enabled
      // while the header's right edge lies past the visible strip.
      _btnLeft.Enabled	= _header.Left < 0;
      _btnRight.Enabled	= _header.Right > _headerStrip.ClientSize.Width;
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      // Re-lays out with the widths already computed, so a resize keeps the measured header sizes.
      LayoutHeaders(_fixedHeader.Width, _header.Width);
    }

    private void LayoutHeaders(int fixedWidth, int movableWidth)
    {
      int height	= _itemSize.Height;
      // The buttons are squares of the header height, and the strip gets the rest. Example: Width
      // 500, fixed 147, height 20 gives a strip 313 wide, with buttons at x 460 and 480.
      int stripWidth	= Math.Max(0, Width - fixedWidth - 2 * height);
      _headerRow.Height	= height;
      _fixedHeader.SetBounds(0, 0, fixedWidth, height);
      _headerStrip.SetBounds(fixedWidth, 0, stripWidth, height);
      _btnLeft.SetBounds(fixedWidth + stripWidth, 0, height, height);
      _btnRight.SetBounds(fixedWidth + stripWidth + height, 0, height, height);
      int left	= _header.Left;
      // The current scroll offset is kept unless all movable tabs fit. In that case the header
      // snaps back to 0. Example: 114 is at most 313, so the offset becomes 0.
      if(movableWidth <= stripWidth)
        left	= 0;
      // The header is never narrower than the strip, so it always covers the visible area.
      _header.SetBounds(left, 0, Math.Max(movableWidth, stripWidth), height);
      RefreshButtonStates();
    }

    private void ScrollHeader(int step)
    {
      XPTabPage[] pages	= _header.GetHeaderPages();
      // If the first visible page is not found, IndexOf gives -1. A right step then picks index 0,
      // and a left step gives -2, which is ignored.
      int idx	= Array.IndexOf(pages, _header.FirstVisiblePage) + step;
      // Stepping past either end does nothing.
      if(idx >= 0 && idx < pages.Length)
        FirstVisibleTabPage	= pages[idx];
    }
  }
}
