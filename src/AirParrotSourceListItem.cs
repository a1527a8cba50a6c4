/*
 * Holds the entries of a list of capture sources for WPF data binding. The base class carries a
 * name and a submenu flag. The derived item describes one source: a display, an extended desktop,
 * an application window, audio only or a media file. Each setter stores its value and then raises
 * change notifications for itself and for the computed properties that read it (FullName,
 * DisplayName, IconSource, HasIcon), so bound views re-read the derived text and icons. The
 * constructor that takes an APApplication copies that object's fields straight into the backing
 * fields and wraps its native icon handle in a System.Drawing Icon, which IconSource later
 * converts into a WPF image.
 */
using SquirrelsWPFObjects;
using System;
using System.Collections.Generic;
using Squirrels;
using System.Reflection;
using System.Drawing;
using System.Windows;

namespace AirParrot2
{
    /// <summary>
    /// Shared base for list entries: it holds only the name and the submenu flag, and raises
    /// notifications through the inherited NotifyPropertyChanged.
    /// </summary>
    public class AirParrotListItemBase : SquirrelsBaseClass
    {
        private string _Name = "";
		/// <summary>
		/// The setter also notifies FullName and DisplayName, because the derived class builds both
		/// from Name, so bound text refreshes when the name changes.
		/// </summary>
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
				NotifyPropertyChanged("Name");
				NotifyPropertyChanged("FullName");
				NotifyPropertyChanged("DisplayName");
			}
		}

        /// <summary>
        /// The application constructor sets this to true when the application reports at least one
        /// child; otherwise it stays false.
        /// </summary>
        private bool _HasSubMenu;
        public bool HasSubMenu
        {
            get
            {
                return _HasSubMenu;
            }
            set
            {
                _HasSubMenu = value;
                NotifyPropertyChanged("HasSubMenu");
            }
        }
    }

    public class AirParrotSourceListItem : AirParrotListItemBase
    {
        /// <summary>
        /// Unknown is the first member and so the default value, which a parameterless item keeps
        /// until SourceType is assigned.
        /// </summary>
        public enum SourceTypes
        {
            Unknown,
            Display,
            ExtendedDesktop,
            App,
            AudioOnly,
            Media
        }

        /// <summary>
        /// A static slot shared by every instance instead of being per item; nothing in this class
        /// assigns or reads it.
        /// </summary>
        public static AirParrotSourceListItem SelectedSource;

        private Squirrels.APApplication _APApplicationObject;
        private Squirrels.APDisplay _APDisplayObject;
        private List<Squirrels.APApplication> _ApplicationChildren;
        private System.IntPtr _ApplicationHwnd;
        private bool _ApplicationShowWindowName;
        private Icon _ApplicationIcon = null;
        private string _MediaFileName;
        private string _MediaFilePath;
        private int _DisplayIndex;
        private double _DisplayResWidth;
        private double _DisplayResHeight;
        private bool _IsConnected;
        private bool _IsSelected;
        private SourceTypes _SourceType;

        /// <summary>
        /// Returns the instance itself, so a binding path can reach the whole item.
        /// </summary>
        public AirParrotSourceListItem Self { get { return this; } }
        public Squirrels.APApplication APApplicationObject
        {
            get
            {
                return _APApplicationObject;
            }
            set
            {
                _APApplicationObject = value;
                NotifyPropertyChanged("APApplicationObject");
            }
        }
        public Squirrels.APDisplay APDisplayObject
        {
            get
            {
                return _APDisplayObject;
            }
            set
            {
                _APDisplayObject = value;
                NotifyPropertyChanged("APDisplayObject");
            }
        }
        public List<Squirrels.APApplication> ApplicationChildren 
        {
            get
            {
                return _ApplicationChildren;
            }
            set
            {
                _ApplicationChildren = value;
                NotifyPropertyChanged("ApplicationChildren");
            }
        }
        public System.IntPtr ApplicationHwnd {
            get
            {
                return _ApplicationHwnd;
            }
            set
            {
                _ApplicationHwnd = value;
                NotifyPropertyChanged("ApplicationHwnd");
            }
        }
        /// <summary>
        /// Notifies FullName because the App case of FullName chooses between ApplicationWindowName
        /// and Name on this flag; DisplayName does not read it, so it is not notified.
        /// </summary>
        public bool ApplicationShowWindowName
        {
            get
            {
                return _ApplicationShowWindowName;
            }
            set
            {
                _ApplicationShowWindowName = value;
                NotifyPropertyChanged("ApplicationShowWindowName");
                NotifyPropertyChanged("FullName");
            }
        }
        
        /// <summary>
        /// Starts at -1 and keeps that value until the application constructor copies in the
        /// process ID.
        /// </summary>
        private int _ApplicationProcessId = -1;
        public int ApplicationProcessId
        {
            get
            {
                return _ApplicationProcessId;
            }
            set
            {
                _ApplicationProcessId = value;
                NotifyPropertyChanged("ApplicationProcessId");
            }
        }
        public Icon ApplicationIcon
        {
            get
            {
                return _ApplicationIcon;
            }
            set
            {
                _ApplicationIcon = value;
                NotifyPropertyChanged("ApplicationIcon");
            }
        }
        /// <summary>
        /// Starts empty rather than null, so DisplayName adds no window suffix until a window name
        /// is set.
        /// </summary>
        private string _ApplicationWindowName = "";
        public string ApplicationWindowName
        {
            get
            {
                return _ApplicationWindowName;
            }
            set
            {
                _ApplicationWindowName = value;
                NotifyPropertyChanged("ApplicationWindowName");
                NotifyPropertyChanged("FullName");
                NotifyPropertyChanged("DisplayName");
            }
        }
        /// <summary>
        /// Zero-based; FullName shows it plus one, so index 0 appears as display 1.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return _DisplayIndex;
            }
            set
            {
                _DisplayIndex = value;
                NotifyPropertyChanged("DisplayIndex");
                NotifyPropertyChanged("FullName");
            }
        }
        /// <summary>
        /// Returns null when Name is null. Every occurrence of "Display" in Name is replaced with
        /// the localized resource string. For App sources, " - " and the window name are added when
        /// the window name is not empty: Name "Editor" with window "Notes" gives "Editor - Notes",
        /// and an empty window name gives "Editor".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.Name == null)
                    return null;

                if(SourceType == SourceTypes.App)
                {
                    string ret = this.Name.Replace("Display", Properties.Resources.Display);
                    if(!String.IsNullOrEmpty(ApplicationWindowName))
                    {
                        ret += " - " + ApplicationWindowName;
                    }
                    return ret;
                }

                return this.Name.Replace("Display", Properties.Resources.Display);
            }
        }
        public double DisplayResWidth
        {
            get
            {
                return _DisplayResWidth;
            }
            set
            {
                _DisplayResWidth = value;
                NotifyPropertyChanged("DisplayResWidth");
                NotifyPropertyChanged("FullName");
            }
        }
        public double DisplayResHeight
        {
            get
            {
                return _DisplayResHeight;
            }
            set
            {
                _DisplayResHeight = value;
                NotifyPropertyChanged("DisplayResHeight");
                NotifyPropertyChanged("FullName");
            }
        }
        /// <summary>
        /// The display cases build the resolution from double.ToString() under the current culture.
        /// For example, index 0 at 1920 x 1080 gives the Display resource followed by " 1 (1920 x
        /// 1080)". Extended desktop shows only the resolution after its own resource text. Unknown,
        /// AudioOnly and Media fall through to Name.
        /// </summary>
        public string FullName
        {
            get
            {
                switch(SourceType)
                {
                    case SourceTypes.ExtendedDesktop:
                        return Properties.Resources.ExtendDesktop + " (" + DisplayResWidth.ToString() + " x " + DisplayResHeight.ToString() + ")";
                    case SourceTypes.Display:
                        return Properties.Resources.Display + " " + (DisplayIndex + 1).ToString() + " (" + DisplayResWidth.ToString() + " x " + DisplayResHeight.ToString() + ")";
                    case SourceTypes.App:

                        // Unlike DisplayName, this returns the window name alone when the flag is
                        // set, even if that name is empty.
                        if(ApplicationShowWindowName)
                            return ApplicationWindowName;
                        else
                            return Name;
                        
                    default:
                        return Name;
                }                
            }
        }
        /// <summary>
        /// Calls the IconSource getter each time, which can create a new image just to test it for
        /// null; it is false only for SourceTypes.Unknown, or for a case whose getter returns null.
        /// </summary>
        public bool HasIcon
        {
            get
            {
                if (this.IconSource != null)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Each call creates a new image instead of caching one. The pack URI is built from the
        /// executing assembly's name, so the resource paths resolve inside this assembly. The "-on"
        /// image is chosen only when the item is both selected and connected; any other combination
        /// gives the "-off" image.
        /// </summary>
        public System.Windows.Media.ImageSource IconSource
        {
            get
            {
                switch(SourceType)
                {
                    case SourceTypes.AudioOnly:
                        if(this.IsSelected && this.IsConnected)
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name +";component/Resources/audio-on.png", UriKind.RelativeOrAbsolute));
                        else
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name +";component/Resources/audio-off.png", UriKind.RelativeOrAbsolute));

                    case SourceTypes.Display:
                        if (this.IsSelected && this.IsConnected)
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/desktop-on.png", UriKind.RelativeOrAbsolute));
                        else
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/desktop-off.png", UriKind.RelativeOrAbsolute));
                    
                    case SourceTypes.ExtendedDesktop:
                        if (this.IsSelected && this.IsConnected)
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/extension-on.png", UriKind.RelativeOrAbsolute));
                        else
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/extension-off.png", UriKind.RelativeOrAbsolute));
                        
                    case SourceTypes.App:
                        // An App item with a native icon shows that icon instead of the generic
                        // app image, and it ignores the selected and connected state.
                        if (this._ApplicationIcon != null)
                        {
                            try
                            {
                                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(_ApplicationIcon.Handle,
                                                                System.Windows.Int32Rect.Empty,
                                                                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                            }catch { }
                        }

                        if (this.IsSelected && this.IsConnected)
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/app-on.png", UriKind.RelativeOrAbsolute));
                        else
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/app-off.png", UriKind.RelativeOrAbsolute));
                        
                    case SourceTypes.Media:
                        if (this.IsSelected && this.IsConnected)
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/stream-media-on.png", UriKind.RelativeOrAbsolute));
                        else
                            return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/stream-media-off.png", UriKind.RelativeOrAbsolute));
                        
                    // Reached only for SourceTypes.Unknown, and makes HasIcon false.
                    default:
                        return null;
                }
            }
        }
        /// <summary>
        /// Notifies IconSource because the on/off choice in IconSource depends on this flag
        /// together with IsSelected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                _IsConnected = value;
                NotifyPropertyChanged("IsConnected");
                NotifyPropertyChanged("IconSource");
            }
        }
        /// <summary>
        /// Also notifies IconSource, for the same on/off choice that depends on IsConnected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                NotifyPropertyChanged("IsSelected");
                NotifyPropertyChanged("IconSource");
            }
        }
        /// <summary>
        /// Stored and notified only; nothing in this class reads it.
        /// </summary>
        public string MediaFileName
        {
            get
            {
                return _MediaFileName;
            }
            set
            {
                _MediaFileName = value;
                NotifyPropertyChanged("MediaFileName");
            }
        }
        public string MediaFilePath
        {
            get
            {
                return _MediaFilePath;
            }
            set
            {
                _MediaFilePath = value;
                NotifyPropertyChanged("MediaFilePath");
            }
        }
        /// <summary>
        /// Notifies every computed property, because each one branches on the source type. Changing
        /// the type can alter the text, the icon and whether an icon exists at all.
        /// </summary>
        public SourceTypes SourceType 
        {
            get
            {
                return _SourceType;
            }
            set
            {
                _SourceType = value;
                NotifyPropertyChanged("SourceType");
                NotifyPropertyChanged("IconSource");
                NotifyPropertyChanged("FullName");
                NotifyPropertyChanged("DisplayName");
                NotifyPropertyChanged("HasIcon");
            }
        }

        /// <summary>
        /// Leaves SourceType as Unknown and Name as an empty string, so IconSource returns null
        /// until the caller sets the fields.
        /// </summary>
        public AirParrotSourceListItem()
        {

        }
        /// <summary>
        /// Dereferences app without a null check. Most values are written to backing fields, so
        /// only the Name and HasSubMenu setters raise notifications here. The source type is set
        /// before Name, so DisplayName and FullName already follow the App rules when Name is
        /// assigned.
        /// </summary>
        public AirParrotSourceListItem(Squirrels.APApplication app)
        {
            this._APApplicationObject = app;
            this._SourceType = SourceTypes.App;
            this.Name = app.Name;
            this._ApplicationWindowName = app.WindowName;
            this._ApplicationProcessId = app.ProcessID;

            // Keeps a reference to the application's own children list rather than copying it.
            this._ApplicationChildren = app.Children;

            // Checks for null first, so an application without a children list leaves HasSubMenu
            // false instead of throwing.
            if (this._ApplicationChildren != null && this._ApplicationChildren.Count > 0)
                this.HasSubMenu = true;

            this._ApplicationHwnd = app.HwndToIntPtr();
            _ApplicationIcon = null;
            // A zero handle means the application has no icon, and _ApplicationIcon stays null.
            // IconSource then uses the generic app images instead of calling Icon.FromHandle on an
            // empty handle.
            if (app.IconToIntPtr().ToInt64() != 0)
            {
                _ApplicationIcon = System.Drawing.Icon.FromHandle(app.IconToIntPtr());
            }
        }
    }
}
