/*
 * Holds the per-tab data (caption, colours, image, sizing rules, the hosted Control) and derives
 * layout values such as Width, Left, Selected and HeaderControl from the owning XPTabControl.
 * XPTabPageCollection stores the pages, attaches each inserted page to the control, and keeps the
 * selection on the same page across inserts and removals. Many page members dereference the owner,
 * so a page must be attached, through the constructor or by inserting it into the collection,
 * before they are read. The remaining classes carry pages in event arguments.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalbemex.DbTools.Controls
{
  public class XPTabPage
  {
    private Control				_ctrl;
    private string				_caption	= "";
    private Font				_font;
    /// <summary>
    /// Owner. Null until set by a constructor or by SetTabControl on insert.
    /// </summary>
    private XPTabControl		_tab;
    private bool				_fixed;
    private Color				_backColor			= SystemColors.ControlLight;
    private Color				_selBackColor		= SystemColors.Window;
    /// <summary>
    /// Used only when AutoSize is false. A value of 0 means ItemSize.Width of the owner is used
    /// instead.
    /// </summary>
    private int					_width				= 100;
    private bool				_autoSize			= true;
    private Image				_image;
    private Color				_backColorGradientEnd	= SystemColors.Window;
    private Color				_selBackColorGradientEnd= SystemColors.Window;
    private bool				_selFillGradient;
    private bool				_fillGradient			= true;
    /// <summary>
    /// Index into the owner's ImageList, used only when no Image is set.
    /// </summary>
    private int					_imageIndex				= 0;
    /// <summary>
    /// Ordering key that InsertAt uses to find a page's position.
    /// </summary>
    private int					_internalIndex			= -1;
    private string				_tabToolTip				= "";
    private Brush				_backTextBrush			= SystemBrushes.ControlText;
    private Brush				_selectedTextBrush		= SystemBrushes.ControlText;

    public XPTabPage()
    {
    }

    public XPTabPage(XPTabControl tab, string caption, Control ctrl)
    {
      _tab	= tab;
      _caption	= caption;
      _ctrl		= ctrl;
    }

    /// <summary>
    /// Leaves the owner unset. Adding the page to a collection attaches it.
    /// </summary>
    public XPTabPage(string caption, bool locked, Control ctrl)
    {
      _caption	= caption;
      _fixed	= locked;
      _ctrl		= ctrl;
    }

    internal void LeftMouseButtonClicked()
    {
      _tab.OnPageLeftMouseButtonClicked(this);
    }

    internal void Activate()
    {
      _tab.SelectedTabPage	= this;
    }

    internal void SetTabControl(XPTabControl parent)
    {
      _tab	= parent;
    }

    public bool Fixed
    {
      get { return _fixed; }
      set { _fixed = value; }
    }

    public System.Windows.Forms.Control Control
    {
      get { return _ctrl; }
      set { _ctrl = value; }
    }

    public string Text
    {
      get { return _caption;	}
      // With a fixed width only a repaint is needed. An auto-sized width depends on the text, so
      // the owner must lay out the headers again.
      set { 
        _caption		= value;  
        if(this.HeaderControl != null && !this.AutoSize)
          this.HeaderControl.Refresh();
        else
          _tab.RecalculateHeaderContainers();
      }
    }

    public Font Font
    {
      // Falls back to the owner's font when none is set here.
      get {
        if(_font != null)
          return _font;
        else
          return _tab.Font;
      }
      set { _font = value; }
    }

    public XPTabControl TabControl
    {
      get { return _tab; }
    }

    public bool Selected
    {
      // Compares positions in the owner's TabPages, so a page not in the collection (IndexOf -1)
      // counts as selected only when SelectedIndex is also -1.
      get { return _tab.SelectedIndex == _tab.TabPages.IndexOf(this); }
    }

    public Color BackColor
    {
      get { return _backColor; }
      set { _backColor = value; }
    }

    public Color SelectedBackColor
    {
      get { return _selBackColor; }
      set { _selBackColor = value; }
    }

    public Color BackColorGradientEnd
    {
      get { return _backColorGradientEnd; }
      set { _backColorGradientEnd = value; }
    }

    public Color SelectedBackColorGradientEnd
    {
      get { return _selBackColorGradientEnd; }
      set { _selBackColorGradientEnd = value; }
    }

    public bool SelectedFillGradient
    {
      get { return _selFillGradient; }
      set { _selFillGradient = value; }
    }

    public bool FillGradient
    {
      get { return _fillGradient; }
      set { _fillGradient = value; }
    }

    [DefaultValue(0)]
    public int Width
    {
      get { 
        // Measures in bold so the width does not change when the page becomes selected and is
        // drawn bold. Fixed pages get 10px plus image width. Movable pages also get 90% of
        // ItemSize.Height, while their shape narrows along a 45° edge about as wide as the strip
        // is tall. For text 60, image 16 and height 20: fixed 86, movable 104.
        if(_autoSize) {
          // Needs the header's window handle, so the page must belong to a header control.
          Graphics g	= Graphics.FromHwnd(HeaderControl.Handle);
          Font bold	= new Font(Font, FontStyle.Bold);
          int sz		= (int) g.MeasureString(Text, 
            bold, 1028).Width;
          bold.Dispose();
          g.Dispose();
          if(this.Fixed)
            return sz + 10 + this.ImageWidth;
          else
            return sz + 10 + this.ImageWidth + ((int) (_tab.ItemSize.Height * 0.9));
        } else if(_width == 0)
          return _tab.ItemSize.Width;
        else
          return _width; 
      }
      set { _width = value; }
    }

    public bool AutoSize
    {
      get { return _autoSize; }
      set { _autoSize = value; }
    }

    public Image Image
    {
      get { return _image; }
      set { _image = value; }
    }

    public int ImageIndex
    {
      get { return _imageIndex; }
      set { 
        _imageIndex = value; 
        // The image is drawn from the index during painting, so the header is repainted here.
        HeaderControl.Refresh();
      }
    }

    [Browsable(false)]
    public int ImageWidth
    {
      // An explicit Image wins, then the ImageList's common size. The value is 0 when neither
      // exists, which removes the image gap from text placement and width.
      get {
        if(_image != null)
          return _image.Width;
        else if(_tab.ImageList != null)
          return _tab.ImageList.ImageSize.Width;
        else
          return 0;
      }
    }

    [Browsable(false)]
    public int ImageHeight
    {
      get {
        if(_image != null)
          return _image.Height;
        else if(_tab.ImageList != null)
          return _tab.ImageList.ImageSize.Height;
        else
          return 0;
      }
    }

    internal Image EffectiveImage
    {
      get {
        // Returns the explicit Image, otherwise the ImageList entry at ImageIndex.
        if(_image != null)
          return _image;
        else if(_tab.ImageList != null)
          return _tab.ImageList.Images[_imageIndex];
        else
          return null;
      }
    }

    internal XPTabControlHeader HeaderControl
    {
      get {
        // Fixed pages live in the fixed strip and the others in the scrolling strip.
        if(this.Fixed)
          return _tab.FixedHeaderContainer;
        else
          return _tab.HeaderContainer;
      }
    }

    internal int InternalPageIndex
    {
      get { return _internalIndex; }
      set { _internalIndex = value; }
    }

    public string PageToolTip
    {
      get { return _tabToolTip; }
      set { _tabToolTip = value; }
    }

    public int Left
    {
      // Position in the header's parent coordinates: the header's Left plus the widths and movable
      // gaps of the pages before this one. A negative result means the page is scrolled partly off
      // the left, which OnMouseDown checks.
      get {
        if(HeaderControl == null) {
          return 0;
        } else {
          XPTabPage[]	pages	= HeaderControl.GetHeaderPages();
          if(pages.Length == 0) {
            return 0;
          } else {
            int	currPos			= HeaderControl.Left;
            for(int i = 0; i < pages.Length; i++) {
              if(pages[i] == this) {
                return currPos;
              }
              currPos			+= pages[i].Width + _tab.DistBetweenMovablePages;
            }
            return currPos;
          }
        }
      }
    }

    public Brush BackTextBrush
    {
      get { return _backTextBrush; }
      set { _backTextBrush = value; }
    }

    public Brush SelectedTextBrush
    {
      get { return _selectedTextBrush; }
      set { _selectedTextBrush = value; }
    }
  }

  /// <summary>
  /// Lets callers insert and remove pages while the owner keeps the same page selected once indices
  /// shift.
  /// </summary>
  public class XPTabPageCollection : CollectionBase
  {
    private XPTabControl			_tab;
    /// <summary>
    /// The selection captured just before an insert or removal, restored afterwards and then
    /// cleared.
    /// </summary>
    private XPTabPage				_savedCurrentPage;

    public XPTabPageCollection(XPTabControl tab)
    {
      _tab				= tab;
    }

    protected override void OnRemove(int index, object value)
    {
      _savedCurrentPage	= _tab.SelectedTabPage;
    }

    protected override void OnInsert(int index, object value)
    {
      _savedCurrentPage	= _tab.SelectedTabPage;
      XPTabPage page	= value as XPTabPage;
      page.SetTabControl(_tab);
    }

    protected override void OnInsertComplete(int index, object value)
    {
      XPTabPage	selectedTab		= _tab.SelectedTabPage;
      _tab.RecalculateHeaderContainers();
      // The first page ever added becomes selected. Otherwise the saved page's new index is used.
      // For example, if the selected page was at 2 and a page is inserted at 0, SelectedIndex
      // becomes 3.
      if(index == 0 && this.Count == 1)
        _tab.SelectedIndex		= 0;
      else {
        int pageIdx				= IndexOf(_savedCurrentPage);
        if(pageIdx > -1)
          _tab.SelectedIndex	= pageIdx;
      }
      _savedCurrentPage	= null;
    }

    protected override void OnRemoveComplete(int index, object value)
    {
      _tab.RecalculateHeaderContainers();
      // First clamps SelectedIndex into range, or to -1 when the collection is empty. Then it
      // restores the saved page if it is still present. If the selected page itself was removed it
      // is not found, so the clamped index is reassigned. For example, removing the selected last
      // page of 3 leaves index 1.
      if(_tab.SelectedIndex >= _tab.TabPages.Count && _tab.TabPages.Count > 0)
        _tab.SelectedIndex	= _tab.TabPages.Count - 1;
      else if(_tab.TabPages.Count == 0)
        _tab.SelectedIndex	= -1;
      int pageIdx				= IndexOf(_savedCurrentPage);
      if(pageIdx > -1)
        _tab.SelectedIndex	= pageIdx;
      else
        _tab.SelectedIndex	= _tab.SelectedIndex;

      _tab.OnPageRemoved(value as XPTabPage);
      _savedCurrentPage	= null;
    }

    /// <summary>
    /// Finds the position before the first page whose InternalPageIndex is at least the new page's,
    /// or the end if there is none. With keys [0, 2, 5] and a new key of 3, the page goes at
    /// position 2.
    /// </summary>
    public void InsertAt(int index, XPTabPage page)
    {
      int insertPos	= 0;
      for(int i = 0; i < this.Count; i++) {
        if(this[i].InternalPageIndex >= page.InternalPageIndex) {
          insertPos	= i;
          break;
        }
        insertPos	= i + 1;
      }
      List.Insert(insertPos, page);
    }

    public void Add(XPTabPage page)
    {
      List.Add(page);
    }

    /// <summary>
    /// The page is attached to the owner when created. Over the limit, the user is warned, the
    /// owner is asked about closing the unadded page, and null is returned, so callers must handle
    /// null. Otherwise the page is added and selected.
    /// </summary>
    public XPTabPage Add(string tabCaption, bool fixedPage, Control ctrl)
    {
      XPTabPage xpPage= new XPTabPage(_tab, tabCaption, ctrl);
      
      //-----------PLUGIN SPECIFIC-----------
      //Restricts the number of tabs / plugins that can run at one
      //time in the application.
      if (_tab.countPluginPages() >= MaxPluginPages)
      {
        string message = "Only " + MaxPluginPages + 
                                 " server tabs can be opened at one time.  " +
                                 "Close one or more server tabs to proceed.";
        MessageBox.Show(message, "Server Max reached", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        _tab.AskCanClosePage(xpPage);
        return null;
      }
      //------------END PLUGIN SPECIFIC-------

      xpPage.Fixed		= fixedPage;
      List.Add(xpPage);
      _tab.SelectedTabPage = xpPage;
      return xpPage;
    }

    /// <summary>
    /// Page limit checked against the owner's countPluginPages in Add.
    /// </summary>
    private int MaxPluginPages = 3;

    public XPTabPage Add(string tabCaption)
    {
      // Adds a movable page with no hosted control.
      return Add(tabCaption, false, null);
    }

    public int IndexOf(XPTabPage page)
    {
      return List.IndexOf(page);
    }

    public void Remove(XPTabPage page)
    {
      List.Remove(page);
    }


    public XPTabPage this[int index]
    {
      get { return List[index] as XPTabPage; }
    }
  }

  public class XPTabPageEventArgs : EventArgs
  {
    private XPTabPage	_page;

    public XPTabPageEventArgs(XPTabPage page)
    {
      _page	= page;
    }

    public XPTabPage TabPage
    {
      get { return _page; }
    }
  }

  public class XPTabPageCancelEventArgs : XPTabPageEventArgs
  {
    private bool	_cancel;

    public XPTabPageCancelEventArgs(XPTabPage page) : base(page)
    {
    }

    /// <summary>
    /// False unless a handler sets it.
    /// </summary>
    public bool Cancel
    {
      get { return _cancel; }
      set { _cancel = value; }
    }
  }

  public class XPTabPageChangeEventArgs : XPTabPageEventArgs
  {
    private XPTabPage	_previousPage;

    /// <summary>
    /// TabPage holds the newly selected page, and PreviousPage holds the page selected before the
    /// change.
    /// </summary>
    public XPTabPageChangeEventArgs(XPTabPage prevSelection, XPTabPage newSelection)
      : base(newSelection)
    {
      _previousPage	= prevSelection;
    }

    public XPTabPage PreviousPage
    {
      get { return _previousPage; }
    }
  }
}
