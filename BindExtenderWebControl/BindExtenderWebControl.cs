/*
 * BindExtender is a non-visual control that holds BindProperty entries, each linking one property
 * of a page control to one member of a data source. DataBind climbs from the extender's parent to
 * the nearest UserControl or Page, or to the top of the tree, then lets each entry read its member
 * from the source and write it into the control through AssemblyUtility. CreateObject runs the
 * reverse for two-way entries and copies control values into an object or a DataSet row. Property
 * setters and collection adds call NotifyDesigner so that the designer records changes. Here
 * design mode means that there is no current HttpContext.
 */
namespace BindExtenderWebControl
{
    #region Using Namespaces

    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.Design;
    using System.Web.UI.WebControls;

    #endregion

    /// <summary>
    /// Markup inside the tag is parsed into BindProperties, and ProvideProperty offers a
    /// BindProperty on other controls, which by the extender-provider convention is served by
    /// GetBindProperty(Control).
    /// </summary>
    [ParseChildren(true, "BindProperties")]
    [DefaultProperty("BindProperties")]
    [NonVisualControl]
    [PersistChildren(false)]
    [ProvideProperty("BindProperty", typeof(Control))]
    [Designer(typeof(BindExtenderDesigner))]
    public class BindExtender : Control, IExtenderProvider
    {
        #region Instance Fields

        /// <summary>
        /// Created once in the constructor and owned by this extender, which Add and AddAt stamp
        /// onto every entry as its Binder.
        /// </summary>
        private BindPropertyCollection bindProperties;
        /// <summary>
        /// Must be set before DataBind is called; while it is null, DataBind does nothing.
        /// </summary>
        private object dataSource; 

        #endregion

        #region Constructors

        public BindExtender()
        {
            // Passing this lets the collection attach the extender to each entry added later.
            bindProperties = new BindPropertyCollection(this);
        }

        #endregion

        #region Properties

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindPropertyCollection BindProperties
        {
            get
            {
                return bindProperties;
            }
        }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        [Browsable(false)]
        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }

        /// <summary>
        /// Counts any call made outside an HTTP request as design time, including code that runs
        /// with no web context at all.
        /// </summary>
        public bool DesignMode
        {
            get
            {
                return ( HttpContext.Current == null );
            }
        }

        #endregion

        #region IExtenderProvider Members

        /// <summary>
        /// Implements the CanExtend.
        /// </summary>
        /// <param name="extendee">The extendee.</param>
        /// <returns>A value indicating.</returns>
        public bool CanExtend( object extendee )
        {
            // Any control can be extended except a BindExtender, this one included.
            if ( ( extendee is Control ) && !( extendee is BindExtender ) )
                return true;

            return false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the BindProperty.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns>A bind property.</returns>
        public BindProperty GetBindProperty( Control control )
        {
            // Entries are matched by ID, so a control with a null ID matches an entry whose
            // ControlId is null. A matched entry gets its Binder reattached so that its setters
            // can notify the designer.
            foreach ( BindProperty p in BindProperties )
            {
                if ( p.ControlId == control.ID )
                {
                    p.Binder = this;
                    return p;
                }
            }

            // When no entry matches, the lookup itself creates and stores one that holds the
            // control instance, so a later DataBind skips the ID search.
            BindProperty newProperty = new BindProperty( this );
            newProperty.ControlId = control.ID;
            newProperty.ControlInstance = control;
            BindProperties.Add( newProperty );
            return newProperty;
        }

        /// <summary>
        /// Gets the BindProperty.
        /// </summary>
        /// <param name="controlId">The id of the control.</param>
        /// <returns>A bind property.</returns>
        public BindProperty GetBindProperty( string controlId )
        {
            // Unlike the Control overload, this one only looks entries up and returns null on a
            // miss.
            foreach ( BindProperty p in BindProperties )
            {
                if ( p.ControlId == controlId )
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// used in Visual Studio design mode
        /// </summary>
        internal void NotifyDesigner()
        {
            // In design mode, tell the designer that object changed
            if ( DesignMode && Site != null )
            {
                // Host and designer come from the site; an unsited component, as outside a
                // designer, has none to notify.
                IDesignerHost host = Site.Container as IDesignerHost;
                // The designer is asked for this component's ControlDesigner, which receives the
                // change event below.
                ControlDesigner designer = host.GetDesigner( this ) as ControlDesigner;

                PropertyDescriptor property = null;
                try
                {
                    // If the BindProperties descriptor can't be read, the method returns quietly
                    // and no change is reported.
                    property = TypeDescriptor.GetProperties( this )[ "BindProperties" ];
                }
                catch
                {
                    return;
                }

                // The old value is passed as null and the whole collection as the new value, so
                // the designer sees the full list as changed.
                ComponentChangedEventArgs args = new ComponentChangedEventArgs( this, property, null, BindProperties );

                // Notify the designer that the control changed
                designer.OnComponentChanged( this, args );
            }
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Binds a data source to the invoked server control and all its child controls.
        /// </summary>
        public override void DataBind()
        {
            if ( dataSource == null )
                return;

            // The climb needs the extender to have a parent. For example, an extender in a Panel
            // inside a UserControl on a Page stops at the UserControl, so ID lookups are scoped to
            // it.
            Control current = Parent;
            while ( current.Parent != null && !( current is UserControl || current is Page ) )
            {
                current = current.Parent;
            }

            // Entries bind in collection order, and the first one that throws stops the rest, so
            // the remaining controls keep their old values.
            foreach ( BindProperty p in BindProperties )
            {
                try
                {
                    p.DataBind( current, DataSource );
                }
                catch ( Exception ex )
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// create type
        /// </summary>
        public object CreateObject( object o )
        {
            // Uses the same climb as DataBind so that both directions search the same part of the
            // tree.
            Control current = Parent;
            while ( current.Parent != null && !( current is UserControl || current is Page ) )
            {
                current = current.Parent;
            }

            foreach ( BindProperty p in BindProperties )
            {
                try
                {
                    // One-way entries only display data and never write back into o.
                    if ( !p.IsDuplexBind )
                        continue;

                    p.CreateProperty( current, o );
                }
                catch ( Exception ex )
                {
                    throw ex;
                }
            }

            // The same instance passed in is returned, because every entry updates it in place.
            return o;
        }

        #endregion
    }

    /// <summary>
    /// One mapping between a control's property (BindToProperty) and a data member (SourceMember),
    /// with an optional format and a flag for two-way use. The control is found through ControlId
    /// or a cached ControlInstance.
    /// </summary>
    [Serializable]
    [Category( "数据" )]
    public class BindProperty
    {
        #region Constructors

        public BindProperty()
        {
            // Entries are two-way by default, so CreateObject includes them unless IsDuplexBind is
            // set to false.
            this.isDuplexBind = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BindProperty"/> class.
        /// </summary>
        /// <param name="binder">The binder.</param>
        public BindProperty( BindExtender binder )
        {
            this.binder = binder;
            this.isDuplexBind = true;
        }

        #endregion

        #region Instance Fields

        /// <summary>
        /// Back reference used only to notify the designer. It is null until Add, AddAt or
        /// GetBindProperty sets it.
        /// </summary>
        private BindExtender binder;
        private string controlId;
        /// <summary>
        /// Once cached, this instance wins over ControlId, so changing ControlId afterwards no
        /// longer changes which control is bound.
        /// </summary>
        private Control controlInstance;
        private string bindProperty;
        private string sourceMember;
        private string displayFormat;
        private bool isDuplexBind;

        #endregion

        #region Private Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="BindProperty"/> is in design mode.
        /// </summary>
        /// <value><c>true</c> if in design mode; otherwise, <c>false</c>.</value>
        protected bool DesignMode
        {
            get
            {
                return ( HttpContext.Current == null );
            }
        }


        /// <summary>
        /// Gets the Extender.
        /// </summary>
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public BindExtender Binder
        {
            get
            {
                return binder;
            }
            set
            {
                binder = value;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the ControlID.
        /// </summary>
        /// <value>An Control Id.</value>
        [Browsable( true )]
        [TypeConverter( typeof( ControlIDConverter ) )]
        [NotifyParentProperty( true )]
        [Description( "需要自动绑定数据的控件 Id。" )]
        [DefaultValue( "" )]
        public string ControlId
        {
            get
            {
                return controlId;
            }
            set
            {
                controlId = value;

                // Each designer-visible setter notifies only at design time and only when attached
                // to an extender, so values set on an unattached entry go unreported.
                if ( DesignMode && Binder != null )
                {
                    Binder.NotifyDesigner();
                }
            }
        }

        /// <summary>
        /// Gets or sets the ControlInstance.
        /// </summary>
        /// <value>A control's instance.</value>
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Description( "需要自动绑定数据的控件实例。" )]
        [NotifyParentProperty( false )]
        public Control ControlInstance
        {
            get
            {
                return controlInstance;
            }
            set
            {
                // Hidden from serialization. GetBindProperty sets it, and so does the first
                // successful DataBind or CreateProperty.
                controlInstance = value;
            }
        }

        /// <summary>
        /// Gets or sets the PropertyName.
        /// </summary>
        /// <value>A PropertyName.</value>
        [Browsable( true )]
        [NotifyParentProperty( true )]
        [Description( "需要自动绑定数据的控件的属性名称。" )]
        public string BindToProperty
        {
            get
            {
                // The property name is resolved by AssemblyUtility case-insensitively and includes
                // non-public properties.
                return bindProperty;
            }
            set
            {
                bindProperty = value;
                if ( DesignMode && Binder != null )
                {
                    Binder.NotifyDesigner();
                }
            }
        }

        /// <summary>
        /// Gets or sets the SourceMember.
        /// </summary>
        /// <value>The data source.</value>
        [Description( "需要绑定到控件中的数据源成员名称。" )]
        [NotifyParentProperty( true )]
        [Browsable( true )]
        public string SourceMember
        {
            get
            {
                return sourceMember;
            }
            set
            {
                sourceMember = value;
                if ( DesignMode && Binder != null )
                {
                    Binder.NotifyDesigner();
                }
            }
        }

        /// <summary>
        /// Gets or sets the DisplayFormat.
        /// </summary>
        /// <value>A display format string.</value>
        [Description( "自动绑定到控件中的值的格式化字符串。" )]
        [NotifyParentProperty( true )]
        [Browsable( true )]
        public string DisplayFormat
        {
            get
            {
                // A composite format applied to the source value as argument {0}, for example
                // "{0:yyyy-MM-dd}".
                return displayFormat;
            }
            set
            {
                displayFormat = value;
                if ( DesignMode && Binder != null )
                {
                    Binder.NotifyDesigner();
                }
            }
        }

        /// <summary>
        /// Gets or sets the IsDuplexBind.
        /// </summary>
        /// <value>If this value is false, 
        /// DataBinder will set value to control, 
        /// but is not refer to getting any data from the receptor control.</value>
        [NotifyParentProperty( true )]
        [Description( "一个值，该值指示是否需要双向绑定数据，如果设置为 <c>false</c>，则只显示数据，而不收集数据。" )]
        [Browsable( true )]
        public bool IsDuplexBind
        {
            get
            {
                return isDuplexBind;
            }
            set
            {
                isDuplexBind = value;
                if ( DesignMode && Binder != null )
                {
                    Binder.NotifyDesigner();
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills the object's property value with the data indicated 
        /// by the DataItem property.
        /// </summary>
        /// <param name="parent">Page control or UserControl.</param>
        /// <param name="dataItem">The data source.</param>
        public void DataBind( Control parent, object dataItem )
        {
            Control control = null;

            // A cached instance is used before any search by ID.
            if ( ControlInstance != null )
            {
                control = ControlInstance;
            }
            else
            {
                control = FindControl( parent, ControlId );
            }

            try
            {
                if ( control == null )
                {
                    throw new ApplicationException( string.Format( "您设置需要自动绑定数据的 Id 为 [{0}] 的控件不存在。", ControlId ) );
                }

                // Caching the found control means later binds skip the recursive search.
                ControlInstance = control;

                object sourceProperty = null;

                // A DataSet binds only when its first table has exactly one row. With no tables,
                // or with zero or several rows, the method returns and leaves the control
                // unchanged.
                if ( dataItem is DataSet )
                {
                    DataSet ds = dataItem as DataSet;
                    if ( ds.Tables.Count == 0 || ds.Tables[ 0 ].Rows.Count != 1 )
                        return;

                    sourceProperty = ds.Tables[ 0 ].Rows[ 0 ][ SourceMember ];
                }
                else if ( dataItem is DataRow )
                {
                    DataRow dr = dataItem as DataRow;
                    // A missing column value arrives as DBNull rather than null, so it goes to the
                    // non-null branch. For text targets, DBNull.ToString() gives an empty string.
                    sourceProperty = dr[ SourceMember ];
                }
                else if ( dataItem is DataTable )
                {
                    DataTable dt = dataItem as DataTable;
                    sourceProperty = dt.Rows[ 0 ][ SourceMember ];
                }
                else if ( dataItem is DataView )
                {
                    DataView dv = dataItem as DataView;
                    // The row is read from the underlying table, so the view's sort and filter are
                    // not applied.
                    sourceProperty = dv.Table.Rows[ 0 ][ SourceMember ];
                }
                else
                {
                    // Any other object is read by reflection, with the member name matched
                    // case-insensitively.
                    sourceProperty = AssemblyUtility.GetProperty( dataItem, SourceMember );
                }

                // The target type is taken from the control property's current runtime value, not
                // from its declared type.
                object bindTarget = AssemblyUtility.GetProperty( control, BindToProperty );
                string bindType = bindTarget.GetType().Name;

                if ( sourceProperty == null )
                {
                    // A null source clears the target: false for Boolean properties and an empty
                    // string otherwise, which SetProperty converts to the property's type.
                    if ( bindType == "Boolean" )
                    {
                        AssemblyUtility.SetProperty( control, BindToProperty, false );
                    }
                    else
                        AssemblyUtility.SetProperty( control, BindToProperty, "" );
                }
                else
                {
                    if ( bindType == "Boolean" )
                    {
                        // The raw value is passed so that ChangeType can convert it, for example
                        // the string "True" into true.
                        AssemblyUtility.SetProperty( control, BindToProperty, sourceProperty );
                    }
                    else if ( string.IsNullOrEmpty( DisplayFormat ) )
                    {
                        AssemblyUtility.SetProperty( control, BindToProperty, sourceProperty.ToString() );
                    }
                    else
                    {
                        // For example, DisplayFormat "{0:N2}" with a source of 1234.5 gives
                        // "1,234.50" under an en-US culture.
                        AssemblyUtility.SetProperty( control, BindToProperty, string.Format( DisplayFormat, sourceProperty ) );
                    }

                }
            }
            catch ( Exception ex )
            {
                throw ex;
            }

        }

        /// <summary>
        /// create type
        /// </summary>
        public void CreateProperty( Control parent, object o )
        {
            Control control = null;

            if ( ControlInstance != null )
            {
                control = ControlInstance;
            }
            else
            {
                control = FindControl( parent, ControlId );
            }

            try
            {
                if ( control == null )
                {
                    throw new ApplicationException( string.Format( "您设置需要自动绑定数据的 Id 为 [{0}] 的控件不存在。", ControlId ) );
                }

                ControlInstance = control;
                // The control's current property value becomes the value written back into o.
                object value = AssemblyUtility.GetProperty( control, BindToProperty );
                // A null control value raises an exception instead of being written, so an empty
                // property stops the whole CreateObject loop.
                if ( value == null )
                {
                    throw new Exception( string.Format( "在Id 为 [{0}] 的控件上不存在属性 [{1}]。", ControlId, BindToProperty ) );
                }

                if ( o is DataSet )
                {
                    DataSet ds = o as DataSet;
                    // Only the first row of the first table is written, and a column that doesn't
                    // exist is skipped silently.
                    if ( ds.Tables[ 0 ].Columns.Contains( sourceMember ) )
                    {
                        ds.Tables[ 0 ].Rows[ 0 ][ SourceMember ] = value;
                    }
                }
                else
                {
                    // SetProperty converts the control's value to the model property's type. For
                    // example, a Text of "42" going into an int property becomes 42.
                    AssemblyUtility.SetProperty( o, SourceMember, value );
                }
            }
            catch ( Exception ex )
            {
                throw ex;
            }
        }

        public override string ToString()
        {
            // Shows the control ID wherever the entry is displayed as text, such as in a
            // collection editor.
            return this.ControlId;
        }

        #endregion

        #region Private Methods

        // 查找控制项
        private Control FindControl( Control parent, string controlId )
        {
            // Parent's FindControl only searches its own naming container, so the method then
            // recurses depth-first through the children and returns the first match. For example,
            // a control inside a UserControl on a Page isn't found by Page.FindControl, but it is
            // found when the recursion reaches the UserControl.
            Control control = parent.FindControl( controlId );

            if ( parent.HasControls() && control == null )
            {
                foreach ( Control current in parent.Controls )
                {
                    control = FindControl( current, controlId );
                    if ( control != null )
                    {
                        return control;
                    }
                }
            }
            return control;
        }

        #endregion
    }

    /// <summary>
    /// A typed list of BindProperty in which Add and AddAt attach the owning extender to each new
    /// entry.
    /// </summary>
    public class BindPropertyCollection : CollectionBase
    {
        private BindExtender binder;

        /// <summary>
        /// Initializes a new instance of the <see cref="BindPropertyCollection"/> class.
        /// </summary>
        /// <param name="binder">The binder.</param>
        public BindPropertyCollection( BindExtender binder )
        {
            this.binder = binder;
        }

        public BindProperty this[ int index ]
        {
            get
            {
                // An item that isn't a BindProperty comes back as null.
                return InnerList[ index ] as BindProperty;
            }
            set
            {
                InnerList[ index ] = value;
            }
        }

        public void Add( BindProperty property )
        {
            if ( binder != null )
            {
                property.Binder = binder;

                if ( binder.DesignMode )
                {
                    // The check runs before the new entry is inserted, so it inspects only the
                    // entries already in the list.
                    UpdateListInDesignMode();
                }
            }

            InnerList.Add( property );
        }

        public void AddAt( int index, BindProperty property )
        {
            if ( binder != null )
            {
                property.Binder = binder;
                if ( binder.DesignMode )
                {
                    UpdateListInDesignMode();
                }
            }

            InnerList.Insert( index, property );
        }

        /// <summary>
        /// The designer is notified if any existing entry lacks BindToProperty or SourceMember. The
        /// loop scans every entry, but notifies at most once.
        /// </summary>
        private void UpdateListInDesignMode()
        {
            if ( binder == null )
                return;

            bool change = false;
            for ( int i = 0; i < Count; i++ )
            {
                if ( string.IsNullOrEmpty( this[ i ].BindToProperty ) || string.IsNullOrEmpty( this[ i ].SourceMember ) )
                {
                    change = true;
                }
            }

            if ( change )
            {
                binder.NotifyDesigner();
            }
        }
    }
}
