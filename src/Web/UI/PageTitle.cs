/*
 * Renders a breadcrumb trail inside an H1 element. The trail is the bound page and its ancestors,
 * root first, separated by " > ", with optional fixed Text placed before or after it. Ancestor
 * entries are link buttons that post back their position in the trail. Clicking one records that
 * position and raises SelectedItemChanged, and handlers read SelectedItem to get the page's Guid.
 * The page ids and TextAlign are kept in control state. On a postback without rebinding, that
 * state rebuilds the same number of child controls and maps the clicked position back to an id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.ComponentModel;

using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Cms;

namespace Telerik.Cms.Web.UI
{
    [ToolboxData( "<{0}:PageTitle runat=server></{0}:PageTitle>" )]
    public class PageTitle : CompositeDataBoundControl
    {
        /// <summary>
        /// This delegate backs the SelectedItemChanged event and holds the combined handlers.
        /// </summary>
        private EventHandler<EventArgs> selectedItemChanged;

        public PageTitle()
        {

        }

        #region Properties
        [Bindable( true )]
        [Category( "Appearance" )]
        [DefaultValue( "" )]
        [Localizable( true )]
        public string Text
        {
            get
            {
                string text = (string)ViewState["Text"];
                if ( text != null )
                {
                    return text;
                }
                return string.Empty;
            }
            set
            {
                ViewState["Text"] = value;
            }
        }

        /// <summary>
        /// align is kept in control state rather than ViewState, so it survives when view state is
        /// turned off.
        /// </summary>
        private TextRender align;

        public enum TextRender
        {
            Left,
            Right
        }

        [Bindable( true )]
        [Category( "Appearance" )]
        [DefaultValue( "" )]
        [Localizable( true )]
        public TextRender TextAlign
        {
            get
            {
                return align;
            }
            set
            {
                align = value;
            }
        }

        /// <summary>
        /// selIndx is set only by btn_Command and starts at 0, which is the root page. ids stays
        /// null until data binding or LoadControlState assigns it.
        /// </summary>
        private int selIndx;
        private Guid[] ids;

        public Guid SelectedItem
        {
            get
            {
                // This reads the ids array filled by binding or by control state, at the position
                // of the last clicked link.
                if ( ids.Length > 0 )
                {
                    return ids[selIndx];
                }
                return Guid.Empty;
            }
        }
        #endregion

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.H1;
            }
        }

        #region Binding
        protected override void OnInit( EventArgs e )
        {
            base.OnInit( e );
            if ( Page != null )
            {
                // Without this registration, SaveControlState and LoadControlState are never
                // called, so ids and align would be lost on postback.
                Page.RegisterRequiresControlState( this );
            }
        }

        protected override void LoadControlState( object savedState )
        {
            // The order must match SaveControlState: index 0 holds ids and index 1 holds align.
            object[] state = (object[])savedState;
            ids = (Guid[])state[0];
            align = (TextRender)state[1];
        }

        protected override object SaveControlState()
        {
            return new object[] { ids, align };
        }

        protected override int CreateChildControls( IEnumerable dataSource, bool dataBinding )
        {
            // Left-aligned text is added as a plain literal before any trail entry.
            if ( align == TextRender.Left && !string.IsNullOrEmpty( Text ) )
                Controls.Add( new LiteralControl( Text ) );
            ICmsPage page = null;
            // Only the first item of the data source is used. An ICmsPage is used directly and an
            // IStagedPage is replaced by its Parent. Any other type, or no data, leaves page null
            // and gives an empty trail.
            if ( dataSource != null )
            {
                IEnumerator e = dataSource.GetEnumerator();
                if ( e.MoveNext() && e.Current != null )
                {
                    if ( e.Current is ICmsPage )
                    {
                        page = (ICmsPage)e.Current;
                    }
                    else if ( e.Current is IStagedPage )
                    {
                        page = ( (IStagedPage)e.Current ).Parent as ICmsPage;
                    }
                }
            }
            List<ICmsPage> pages = GetPages( page );

            // Only binding resizes ids to the trail length. When children are recreated without
            // binding, the ids from control state set the count and no names are assigned here.
            if ( dataBinding )
                ids = new Guid[pages.Count];

            bool locatedRight = align == TextRender.Right && !string.IsNullOrEmpty( Text );
            for ( int i = 0 ; i < ids.Length ; i++ )
            {
                Control c;
                // The last entry is the current page and is shown as a plain label, unless
                // right-aligned text follows it, in which case it is a link too. For example, Home
                // > Products > Item with no right text gives links "0" and "1" and a label for
                // Item.
                if ( !locatedRight && i == ids.Length - 1 )
                {
                    Label l = new Label();
                    c = l;
                }
                else
                {
                    LinkButton btn = new LinkButton();
                    btn.CommandName = "Navigate";
                    // The argument is the entry's index in ids, which btn_Command parses back.
                    btn.CommandArgument = i.ToString();
                    btn.Command += new CommandEventHandler( btn_Command );
                    c = btn;
                }

                Controls.Add( c );

                if ( dataBinding && pages.Count > 0 )
                {
                    string name = pages[i].MenuName;
                    // With localization on, an empty MenuName falls back to Name. With it off,
                    // MenuName is used as is.
                    if ( Telerik.Localization.LocalizationManager.PersistenceMode != Telerik.Localization.Configuration.PersistenceMode.None )
                    {
                        name = string.IsNullOrEmpty( name ) ? pages[i].Name : name;
                    }
                    // A Label takes its text through ITextControl and a LinkButton through
                    // IButtonControl.
                    if ( c is ITextControl )
                    {
                        ((ITextControl)c).Text = name;
                    }
                    else if ( c is IButtonControl )
                    {
                        ((IButtonControl)c).Text = name;
                    }
                    ids[i] = pages[i].ID;
                }
                // A separator follows every entry except the last.
                if ( i < ids.Length - 1 )
                    Controls.Add( new LiteralControl( " > " ) );
            }
            if ( locatedRight )
            {
                // A separator goes in only when there is a trail, so right text with no pages has
                // no leading arrow.
                if ( ids.Length > 0 )
                    Controls.Add( new LiteralControl( " > " ) );
                Controls.Add( new LiteralControl( Text ) );
            }

            // CompositeDataBoundControl keeps this count to recreate the same number of children
            // on postback.
            return ids.Length;
        }

        private void btn_Command( object sender, CommandEventArgs e )
        {
            // The parsed index points into ids, which comes from binding or control state.
            selIndx = int.Parse( (string)e.CommandArgument );
            OnSelectedItemChanged( EventArgs.Empty );
        }
        #endregion

        #region Events
        public event EventHandler<EventArgs> SelectedItemChanged
        {
            add
            {
                selectedItemChanged += value;
            }
            remove
            {
                selectedItemChanged -= value;
            }
        }
        protected void OnSelectedItemChanged( EventArgs e )
        {
            if ( selectedItemChanged != null )
            {
                selectedItemChanged( this, e );
            }
        }
        #endregion

        /// <summary>
        /// Walks the Parent chain until it reaches null, then reverses it so the root comes first.
        /// For example, Item, Products, Home becomes [Home, Products, Item]. A null page gives an
        /// empty list.
        /// </summary>
        private List<ICmsPage> GetPages( ICmsPage page )
        {
            List<ICmsPage> list = new List<ICmsPage>();
            while ( page != null )
            {
                list.Add( page );
                page = page.Parent;
            }
            list.Reverse();
            return list;
        }
    }
}
