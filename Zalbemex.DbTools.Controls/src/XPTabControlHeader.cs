/*
 * Draws one strip of tab buttons for an XPTabControl, either its fixed pages or its movable pages,
 * depending on the flag given at construction. Painting, hit testing and scrolling all walk the
 * same filtered page list. Each of them advances an x position by a page's Width plus the gap for
 * that kind of page. Drawing and hit testing build shapes with the same path methods, so the
 * clickable area matches what is painted. The movable strip scrolls by changing the control's own
 * Left, usually to a negative value, and FirstVisiblePage maps that offset back to a page.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zalbemex.DbTools.Controls
{
  internal class XPTabControlHeader : Control
  {
    private XPTabControl _tabCtrl;
    /// <summary>
    /// True for the fixed strip, false for the movable one. It selects which pages are shown, the
    /// start offset, the gap between pages, and the rounded or pointed button shape.
    /// </summary>
    private bool _paintFixedTabs			= true;
    /// <summary>
    /// Owned by this header and released in Dispose.
    /// </summary>
    private ToolTip _toolTip			= new ToolTip();

    internal XPTabControlHeader(XPTabControl tab, bool paintFixed)
    {
      _tabCtrl			= tab;
      _paintFixedTabs	= paintFixed;
      // OnPaint redraws the whole strip, so skipping the background erase and double buffering
      // keeps repeated repaints during scrolling from flickering.
      SetStyle(ControlStyles.UserPaint | 
        ControlStyles.AllPaintingInWmPaint | 
        ControlStyles.OptimizedDoubleBuffer, true);
      UpdateStyles();
    }

    protected override void Dispose(bool disposing)
    {
      if(disposing) _toolTip.Dispose();
      base.Dispose(disposing);
    }

    protected override void OnMouseMove(MouseEventArgs e) 
    {
      base.OnMouseMove (e);
      XPTabPage page = GetPageAtCursor(e);
      if(page != null) {
        // only need to do this when we've moved the mouse to a different
        // page, otherwise the tip jitters crazily
        string tt = _toolTip.GetToolTip(this);
        // Compares with the tip currently assigned, so the tip is reset only when the cursor
        // crosses onto a page with different tip text.
        if(tt != page.PageToolTip) {
          _toolTip.Hide(this);
          _toolTip.SetToolTip(this, page.PageToolTip);
          _toolTip.Show(page.PageToolTip, this);
        }
      } else {
        _toolTip.Hide(this);
      }
    }

    protected override void OnMove(EventArgs e)
    {
      base.OnMove (e);
      // Scrolling works by changing Left, so each step of a scroll animation passes through here
      // and lets the owner update its buttons.
      _tabCtrl.RefreshButtonStates();
    }

    protected override void OnPaint(PaintEventArgs e) 
    {
      // Limits drawing to the invalidated area.
      Region r	= new Region(e.ClipRectangle);
      e.Graphics.Clip	= r;
      r.Dispose();

      base.OnPaint (e);
      // The movable strip starts at DistBetweenFixedPages and the fixed strip at LeftIndent.
      // GetPageAtCursor starts from the same offsets, so hit tests line up with the painted
      // shapes.
      int currPos	= _tabCtrl.DistBetweenFixedPages;
      if(_paintFixedTabs)	currPos = _tabCtrl.LeftIndent;
      // Baseline along the bottom edge, under all tabs.
      e.Graphics.DrawLine(SystemPens.ControlDark, new Point(0, ClientSize.Height - 1), 
        new Point(ClientSize.Width, ClientSize.Height - 1));

      int selPagePos	= currPos;
      XPTabPage selButton	= null;

      ArrayList alPages	= new ArrayList();
      for(int i = 0; i < _tabCtrl.TabPages.Count; i++)
        if(_tabCtrl.TabPages[i].Fixed == _paintFixedTabs)
          alPages.Add(_tabCtrl.TabPages[i]);

      if(_paintFixedTabs) {
        for(int i = 0; i < alPages.Count; i++) {
          XPTabPage page	= alPages[i] as XPTabPage;
          DrawLockedTab(e.Graphics, page, ref currPos);
        }
      } else {
        // The selected page is skipped in the first pass but its slot is still reserved. It is
        // then drawn last, on top of any neighbour it touches. For example, with A(100), selected
        // B(80), C(90) and a gap of 2 starting at x0, A is drawn at x0, C at x0+184, and B last at
        // x0+102.
        for(int i = 0; i < alPages.Count; i++) {
          XPTabPage page	= alPages[i] as XPTabPage;
          if(page.Selected) {
            selPagePos	= currPos;
            selButton	= page;
            currPos		+= selButton.Width + _tabCtrl.DistBetweenMovablePages;
          }
          else
            DrawStdPage(e.Graphics, page, ref currPos);
        }

        if(selButton != null)
          DrawStdPage(e.Graphics, selButton, ref selPagePos);
      }
    }

    protected override void OnMouseDown(MouseEventArgs e) 
    {
      base.OnMouseDown (e);
      XPTabPage page	= GetPageAtCursor(e);
      if(page != null) {
        // A page whose left edge is scrolled off the strip is made the first visible page, which
        // scrolls it fully into view.
        if(page.Left < 0) {
          // Scroll to left
          _tabCtrl.FirstVisibleTabPage	= page;
        }
        // Selection happens before the menu opens, so a right click acts on the clicked page.
        if(page != _tabCtrl.SelectedTabPage) {
          page.LeftMouseButtonClicked();
          page.Activate();
        }
        if (e.Button == MouseButtons.Right) 
        {
					if (_tabCtrl.PageContextMenuStrip != null) 
					{
            ContextMenuStrip cm	= _tabCtrl.PageContextMenuStrip;
            cm.Show(PointToScreen(new Point(e.X, e.Y)));
					}
				}
      }
    }

    /// <summary>
    /// Returns a new brush that the caller must dispose. Selected pages use SelectedBackColor and
    /// SelectedFillGradient, others use BackColor and FillGradient. A gradient runs vertically from
    /// the gradient-end colour at the top to the base colour at the bottom. Because it is vertical,
    /// only the height of the rectangle matters, not its width or x origin.
    /// </summary>
    protected Brush GetBackBrush(XPTabPage page, int buttonWidth, int buttonHeight)
    {
      Color col	= page.BackColor;
      Brush backBrush	= null;

      if(page.Selected) {
        col			= page.SelectedBackColor;
        if(page.SelectedFillGradient) 
          backBrush	= new LinearGradientBrush(new RectangleF(0, 0, buttonWidth, buttonHeight), 
            page.SelectedBackColorGradientEnd, col, LinearGradientMode.Vertical);
      } else {
        if(page.FillGradient) 
          backBrush	= new LinearGradientBrush(new RectangleF(0, 0, buttonWidth, buttonHeight), 
            page.BackColorGradientEnd, col, LinearGradientMode.Vertical);
      }
      if(backBrush == null)
        backBrush	= new SolidBrush(col);
      return backBrush;
    }

    /// <summary>
    /// Builds an open outline: up the left edge, a radius-4 top-left corner, along the top at y=1,
    /// a radius-4 top-right corner, then down to the bottom. For currPos 10 and width 60, the edges
    /// sit at x=10 and x=70. FillPath closes the open bottom.
    /// </summary>
    protected GraphicsPath GetLockedButtonPath(int currPos, XPTabPage page)
    {
      const int	top			= 1;
      const int	bottom		= 0;
      int	bottomY				= ClientSize.Height - 1 + bottom;
      int	buttonWidth		= page.Width;
      const int	roundSize	= 4;

      GraphicsPath path	= new GraphicsPath();
      path.AddLine(new Point(currPos, bottomY), new Point(currPos, top + roundSize + 1));
      path.AddArc(currPos, top, roundSize * 2, roundSize * 2, 180, 90);
      path.AddLine(new Point(currPos + roundSize + 1, top), new Point(currPos + buttonWidth - roundSize, top));
      path.AddArc(currPos + buttonWidth - (2 * roundSize), top, roundSize * 2, roundSize * 2, 270, 90);
      path.AddLine(new Point(currPos + buttonWidth, top + roundSize), new Point(currPos + buttonWidth, bottomY));
      return path;
    }

    /// <summary>
    /// Paints one fixed tab at currPos and then advances currPos past it by Width plus
    /// DistBetweenFixedPages. The text is bold when selected, and that temporary font is disposed
    /// here. The image sits 3px from the left, the text 3px after it, and both are centred in
    /// deltaY. For a strip height of 24, deltaY is 22; with text height 15, textY is 3, so the text
    /// is drawn at y=4.
    /// </summary>
    protected void DrawLockedTab(Graphics g, XPTabPage page, ref int currPos)
    {
      const int	top			= 1;
      const int	bottom		= 0;
      int	bottomY				= ClientSize.Height - 1 + bottom;
      int	deltaY				= bottomY - top;

      GraphicsPath path	= GetLockedButtonPath(currPos, page);
      Brush backBrush	= GetBackBrush(page, page.Width, ClientSize.Height);
      g.FillPath(backBrush, path);
      g.DrawPath(SystemPens.ControlDark, path);
      backBrush.Dispose();
      path.Dispose();

      Font font	= page.Font;
      if(page.Selected)
        font	= new Font(font, FontStyle.Bold);
      SizeF sz	= g.MeasureString(page.Text, font);
      int textY	= (deltaY - (int) sz.Height) / 2;
      int textX	= 3;
      int imgX	= 3;
      if(page.ImageWidth > 0)
        textX	+= page.ImageWidth + 3;

      StringFormat fmt	= new StringFormat(StringFormat.GenericDefault);
      fmt.Alignment		= StringAlignment.Near;
      g.DrawString(page.Text, font, page.Selected ? page.SelectedTextBrush : page.BackTextBrush,
        new Rectangle(currPos + textX, textY + top, page.Width - textX, (int) sz.Height), 
        fmt);
      fmt.Dispose();
      if(page.Selected) font.Dispose();

      if(page.EffectiveImage != null) {
        int imgY	= (deltaY - page.ImageHeight) / 2;
        // An image as tall as deltaY, or one pixel shorter, would start at y=top. It is nudged
        // down one pixel.
        if(imgY == 0) imgY	= 1;
        g.DrawImage(page.EffectiveImage, currPos + imgX, imgY + top, page.ImageWidth, page.ImageHeight);
      }
      currPos		+= page.Width + _tabCtrl.DistBetweenFixedPages;
    }

    /// <summary>
    /// Builds an open outline with a rounded top-left corner, a flat top, a 45° arc of radius 12,
    /// and a 45° slant down to the bottom at the right border. x1 is chosen so the slant lands
    /// exactly at the bottom-right corner. For right border R=110 and deltaY=22: x1≈71.0, x2≈83.0,
    /// and the arc ends at (91.5, 4.5). The line then runs to (110, 23), which is about 18.5 across
    /// and 18.5 down.
    /// </summary>
    protected GraphicsPath GetStdButtonPath(int currPos, XPTabPage page)
    {
      const int	top			= 1;
      const int	bottom		= 0;
      int	bottomY				= ClientSize.Height - 1 + bottom;
      int	deltaY				= bottomY - top;
      int	buttonWidth		= page.Width;

      int	selTabRightBorder	= currPos + buttonWidth;
      const int	roundSize	= 4;
      const int	pointSize	= 12;

      // use floating point because we need sqrt which returns double
      double	x1	= selTabRightBorder - deltaY + pointSize 
        - pointSize / Math.Sqrt(2) - pointSize / Math.Sqrt(2) - pointSize;
      double	x2	= x1 + pointSize;
      double	x3	= x2 + pointSize / Math.Sqrt(2);
      double	y3	= top + pointSize - (pointSize / Math.Sqrt(2));

      GraphicsPath path	= new GraphicsPath();
      path.AddLine(new Point(currPos, bottomY), new Point(currPos, top + roundSize + 1));
      path.AddArc(currPos, top, roundSize * 2, roundSize * 2, 180, 90);
      path.AddLine(new Point(currPos + roundSize + 1, top), new Point((int) x2, top));
      path.AddArc((int) x1, top, pointSize * 2, pointSize * 2, 270, 45);
      path.AddLine(new Point((int) x3, (int) y3), 
        new Point(selTabRightBorder, bottomY));
      return path;
    }

    /// <summary>
    /// Paints one movable tab the same way as DrawLockedTab but with 5px margins and 4px between
    /// image and text. It advances currPos by Width plus DistBetweenMovablePages.
    /// </summary>
    protected void DrawStdPage(Graphics g, XPTabPage page, ref int currPos)
    {
      const int	top			= 1;
      const int	bottom		= 0;
      int	bottomY				= ClientSize.Height - 1 + bottom;
      int	deltaY				= bottomY - top;

      GraphicsPath path	= GetStdButtonPath(currPos, page);
      // A width of 2 is enough because the gradient is vertical and depends only on height.
      Brush backBrush	= GetBackBrush(page, 2, ClientSize.Height - 1);
      g.FillPath(backBrush, path);
      g.DrawPath(SystemPens.ControlDark, path);
      backBrush.Dispose();
      path.Dispose();

      Font font	= page.Font;
      if(page.Selected)
        font	= new Font(font, FontStyle.Bold);
      SizeF sz	= g.MeasureString(page.Text, font);
      int textY	= (deltaY - (int) sz.Height) / 2;
      int textX	= 5;
      int imgX	= 5;
      if(page.ImageWidth > 0)
        textX	+= page.ImageWidth + 4;

      StringFormat fmt	= new StringFormat(StringFormat.GenericDefault);
      fmt.Alignment		= StringAlignment.Near;
      g.DrawString(page.Text, font, page.Selected ? page.SelectedTextBrush : page.BackTextBrush,
        new Rectangle(currPos + textX, textY + top, page.Width - textX, (int) sz.Height), 
        fmt);
      fmt.Dispose();
      if(page.Selected) font.Dispose();

      if(page.EffectiveImage != null) {
        int imgY	= (deltaY - page.ImageHeight) / 2;
        g.DrawImage(page.EffectiveImage, currPos + imgX, imgY + top, page.ImageWidth, page.ImageHeight);
      }
      currPos		+= page.Width + _tabCtrl.DistBetweenMovablePages;
    }

    /// <summary>
    /// Rebuilds each button path at the same positions OnPaint uses and tests the mouse point
    /// against it. Returns null when no shape contains the point.
    /// </summary>
    internal XPTabPage GetPageAtCursor(MouseEventArgs e)
    {
      int distPages		= 0;
      if(_paintFixedTabs)
        distPages		= _tabCtrl.DistBetweenFixedPages;
      else
        distPages		= _tabCtrl.DistBetweenMovablePages;

      XPTabPage[] pages	= GetHeaderPages();
      int	currPos			= _tabCtrl.DistBetweenFixedPages;
      if(_paintFixedTabs) currPos = _tabCtrl.LeftIndent;
      XPTabPage xpPage	= null;
      XPTabPage xpPage2	= null;
      for(int i = 0; i < pages.Length; i++) {
        xpPage			= null;
        xpPage2			= null;
        GraphicsPath path	= null;
        if(_paintFixedTabs)		path = GetLockedButtonPath(currPos, pages[i]);
        else					path = GetStdButtonPath(currPos, pages[i]);
        if(path.IsVisible(new Point(e.X, e.Y)))
          xpPage		= pages[i];
        path.Dispose();

        // Also tests the next page's shape, because adjacent shapes can both contain the point
        // where they meet.
        if(i < pages.Length - 1) {
          if(_paintFixedTabs)	path = GetLockedButtonPath(currPos + pages[i].Width + _tabCtrl.DistBetweenFixedPages, pages[i + 1]);
          else					path = GetStdButtonPath(currPos + pages[i].Width + _tabCtrl.DistBetweenMovablePages, pages[i + 1]);

          if(path.IsVisible(new Point(e.X, e.Y)))
            xpPage2		= pages[i + 1];
          path.Dispose();
        }
        // selected page overlaps on the right, so the one on the right
        // one has precedence.
        if(xpPage != null && xpPage2 != null) {
          if(xpPage.Selected)
            return xpPage;
          if(xpPage2 != null)
            return xpPage2;
          if(xpPage != null)
            return xpPage;
        } else if(xpPage != null) {
          return xpPage;
        }

        // Advances by the gap for this strip's kind of page, matching the offsets used in the
        // tests above.
        currPos			+= pages[i].Width + distPages;
      }
      return null;
    }

    /// <summary>
    /// Returns this strip's pages in TabPages order, or an empty array when there are none.
    /// </summary>
    internal XPTabPage[] GetHeaderPages()
    {
      ArrayList al	= new ArrayList();
      for(int i = 0; i < _tabCtrl.TabPages.Count; i++)
        if(_tabCtrl.TabPages[i].Fixed == _paintFixedTabs)
          al.Add(_tabCtrl.TabPages[i]);

      return al.ToArray(typeof(XPTabPage)) as XPTabPage[];
    }

        internal void ScrollToLeftPosition(int newLeft)
        {
            ScrollToLeftPosition(newLeft, true);
        }

    /// <summary>
    /// Without smoothing, Left jumps straight to the target. With smoothing, each step calls
    /// Refresh so the strip repaints at once. The move runs 20 one-pixel steps (i / 20 + 1 is 1 for
    /// every i below 20), then 2px steps until within 22px, then a snap to 20px away, then 20
    /// one-pixel steps. For example, from 0 to -100: after the first loop Left is -20, the 2px
    /// steps stop at -78, it snaps to -80, then reaches -100.
    /// </summary>
    internal void ScrollToLeftPosition(int newLeft, bool smoothScrolling)
    {
            if (!smoothScrolling)
            {
                this.Left = newLeft;
            }
            else
            {
                int currLeft = this.Left;
                int increment = 1;
                // Moves of 40 pixels or less jump straight to the target.
                if (currLeft > newLeft && currLeft - newLeft > 40)
                {
                    for (int i = 0; i < 20; ++i)
                    {
                        this.Left -= increment;
                        this.Refresh();
                        increment = i / 20 + 1;
                    }
                    while (Left - newLeft > 22)
                    {
                        this.Left -= 2;
                        this.Refresh();
                    }
                    this.Left = newLeft + 20;
                    this.Refresh();
                    for (int i = 0; i < 20; ++i)
                    {
                        this.Left -= 1;
                        this.Refresh();
                    }
                    this.Left = newLeft;
                }
                else if (currLeft < newLeft && newLeft - currLeft > 40)
                {
                    increment = 1;
                    for (int i = 0; i < 20; ++i)
                    {
                        this.Left += increment;
                        this.Refresh();
                        increment = i / 20 + 1;
                    }
                    while (newLeft - Left > 22)
                    {
                        this.Left += 2;
                        this.Refresh();
                    }
                    this.Left = newLeft - 20;
                    this.Refresh();
                    for (int i = 0; i < 20; ++i)
                    {
                        this.Left += 1;
                        this.Refresh();
                    }
                    this.Left = newLeft;
                }
                else
                {
                    this.Left = newLeft;
                }
            }
    }

    internal XPTabControl TabControl
    {
      get { return _tabCtrl; }
      set { _tabCtrl = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    internal XPTabPage FirstVisiblePage
    {
      // When Left is zero or positive nothing is hidden, so the first page is visible. Otherwise
      // the hidden width -Left is matched to a page slot [currPos, currPos + Width + gap). With
      // widths 100 and 80, a gap of 2 and Left -120, the hidden width of 120 falls in [102, 184),
      // so the second page is returned. Returns null when the hidden width is past every slot.
      get {
        XPTabPage[]	pages	= GetHeaderPages();
        if(pages.Length == 0)
          return null;

        int	currPos			= 0;
        int	hiddenWidth		= this.Left;
        if(hiddenWidth >= 0)
          return pages[0];
        hiddenWidth				= -hiddenWidth;
        for(int i = 0; i < pages.Length; i++) {
          if(hiddenWidth >= currPos && hiddenWidth < currPos + pages[i].Width + _tabCtrl.DistBetweenMovablePages)
            return pages[i];
          currPos				+= pages[i].Width + _tabCtrl.DistBetweenMovablePages;
        }
        return null;
      }
      // Ignores null, fixed pages and the fixed strip. The sum of the slots before the page gives
      // the scroll offset, and the header moves smoothly to its negative.
      set {
        if(value == null) return;
        if(value.Fixed || _paintFixedTabs) return;

        XPTabPage[]	pages	= GetHeaderPages();		

        int	currPos			= 0;
        for(int i = 0; i < pages.Length; i++) {
          if(pages[i] == value) break;
          currPos			+= pages[i].Width + _tabCtrl.DistBetweenMovablePages;
        }

        ScrollToLeftPosition(-currPos);
      }
    }

    /// <summary>
    /// Same offset calculation as the FirstVisiblePage setter, but the header jumps to it without
    /// animation.
    /// </summary>
    internal void SetFirstVisiblePageWithoutScrolling(XPTabPage value)
    {
        if (value == null) 
            return;
        if (value.Fixed || _paintFixedTabs) 
            return;

        XPTabPage[] pages	= GetHeaderPages();		
        int currPos = 0;
        for (int i = 0; i < pages.Length; i++) 
        {
            if (pages[i] == value) 
                break;

            currPos	+= pages[i].Width + _tabCtrl.DistBetweenMovablePages;
        }

        ScrollToLeftPosition(-currPos, false);
    }

    internal int FirstVisiblePageIndex
    {
      // The index is within the owner's full TabPages list, which also holds fixed pages, not
      // within this strip. Returns -1 when there is no visible page.
      get {
        XPTabPage	page	= FirstVisiblePage;
        if(page != null)
          return _tabCtrl.TabPages.IndexOf(page);
        else
          return -1;
      }
    }
  }
}
