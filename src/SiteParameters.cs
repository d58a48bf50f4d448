using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Maps.Common.Utils;

using Rendario.Applications.Perseus.Base.Types;
using System.Runtime.Serialization;

using Plugin.Cryo.AutoTemBridge.Interfaces;



namespace Rendario.Applications.Perseus.Plugin.Cryo.Manager
{
    /// <summary>
    /// Holds per-site data for one layer; any field or timeline change raises PropertyChanged.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    // We'll need following data when deserializing old projects, without referencing new dll
    [KnownType(typeof(SiteTimelineNote))]
    [KnownType(typeof(SiteTimelineFile))]
    public class SiteParameters : INotifyPropertyChanged 
    {
        /// <summary>
        /// Order values fix member sequence in the contract; changing or reusing them alters the
        /// serialized layout of existing projects.
        /// </summary>
        [DataMember(Order = 3)]
        Length mappingWD;

        [DataMember]
        Position eucentricPosition;

        [DataMember(Order = 3)]
        Length eucentricWD;

        [DataMember(Order = 2)]
        ObservableCollection<SiteTimelineItem> timelineItems;

        [DataMember(Order = 5)]
        Position lamellaMechanicalPosition;

        [DataMember (Order = 4)]
        Length lamellaWD;

        [DataMember(Order = 6)]
        ELamellaStatus lamellaStatus;

        public SiteParameters()
        {
            timelineItems = new ObservableCollection<SiteTimelineItem>();
            timelineItems.CollectionChanged += TimelineItems_CollectionChanged;
        }

        /// <summary>
        /// Constructor is skipped on deserialization; older projects may lack the timeline
        /// entirely, so it is created before the handler is attached.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (timelineItems == null) // should not normally happen. Needed for backward compatibility.
                timelineItems = new ObservableCollection<SiteTimelineItem>();

            timelineItems.CollectionChanged += TimelineItems_CollectionChanged;
        }

        void TimelineItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The ".items" suffix distinguishes content changes from replacement of the
            // collection, which never happens since it is read-only.
            OnPropertyChanged(nameof(TimelineItems) + ".items");
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// GUID of the Cryo Plugin this item belong to. 
        /// </summary>
        public Guid PluginGuid => PluginGuidHolder.Guid;

        /// <summary>
        /// Gets or sets the stored mapping WD for this projection. 
        /// </summary>
        public Length MappingWD
        {
            get => mappingWD;
            set
            {
                if (mappingWD != value)
                {
                    mappingWD = value;
                    OnPropertyChanged(nameof(MappingWD));
                }
            }
        }

        /// <summary>
        /// Gets or sets the mechanical stage position corresponding to eucentric point of shuttle 1, with beam at eucentric WD. 
        /// </summary>
        public Position EucentricPosition
        {
            get => eucentricPosition;
            set
            {
                if (eucentricPosition != value)
                {
                    eucentricPosition = value;
                    OnPropertyChanged(nameof(EucentricPosition));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Working Distance corresponding to eucentric point of shuttle 1. 
        /// </summary>
        public Length EucentricWD
        {
            get => eucentricWD;
            set
            {
                if (eucentricWD != value)
                {
                    eucentricWD = value;
                    OnPropertyChanged(nameof(EucentricWD));
                }
            }
        }

        /// <summary>
        /// Collection of SiteTimelineItem objects for the current site
        /// </summary>
        public ObservableCollection<SiteTimelineItem> TimelineItems => timelineItems;

        /// <summary>
        /// mechanical position of the lamella
        /// </summary>
        public Position LamellaPosition
        {
            get => lamellaMechanicalPosition;
            set
            {
                if (lamellaMechanicalPosition != value)
                {
                    lamellaMechanicalPosition = value;
                    OnPropertyChanged(nameof(LamellaPosition));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Working Distance corresponding to the lamella.
        /// </summary>
        public Length LamellaWD
        {
            get => lamellaWD;
            set
            {
                if (lamellaWD != value)
                {
                    lamellaWD = value;
                    OnPropertyChanged(nameof(LamellaWD));
                }
            }
        }

        public ELamellaStatus LamellaStatus
        {
            get => lamellaStatus;
            set
            {
                if (lamellaStatus != value)
                {
                    lamellaStatus = value;
                    OnPropertyChanged(nameof(LamellaStatus));
                }
            }
        }
    }

    /// <summary>
    /// Base of timeline entries; the KnownType attributes on SiteParameters let the derived note
    /// and file types deserialize inside the collection.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SiteTimelineItem : INotifyPropertyChanged
    {
        [DataMember]
        DateTime timeCreated;

        public SiteTimelineItem(DateTime timeCreated)
        {
            TimeCreated = timeCreated;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public DateTime TimeCreated
        {
            get => timeCreated;
            set
            {
                if (timeCreated != value)
                {
                    timeCreated = value;
                    OnPropertyChanged(nameof(TimeCreated));
                }
            }
        }
    }

    /// <summary>
    /// SiteTimelineNote is a SiteTimelineItem encapsulating any text note created by the user (can be single or
    /// multi-line). The notes are listed in the listview on the timeline panel.
    /// Each note is timestamped with TimeCreated field.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SiteTimelineNote : SiteTimelineItem
    {
        [DataMember]
        string note;

        public SiteTimelineNote(DateTime timeCreated, string note)
            : base(timeCreated)
        {
            Note = note;
        }

        public string Note
        {
            get => note;
            set
            {
                if (note != value)
                {
                    note = value;
                    OnPropertyChanged(nameof(Note));
                }
            }
        }
    }

    /// <summary>
    /// SiteTimelineFile item contains a path to a file (e.g. a note, document, image) that will be added
    /// to the project.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SiteTimelineFile : SiteTimelineItem
    {
        [DataMember]
        string pathInProject;

        public SiteTimelineFile(DateTime timeCreated, string pathInProject)
            : base(timeCreated)
        {
            PathInProject = pathInProject;
        }

        public string PathInProject
        {
            get => pathInProject;
            // The path is fixed after construction; only the constructor and deserialization set
            // it.
            private set
            {
                if (pathInProject != value)
                {
                    pathInProject = value;
                    OnPropertyChanged(nameof(PathInProject));
                }
            }
        }
    }
}
