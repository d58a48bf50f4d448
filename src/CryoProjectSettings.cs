/*
 * Holds per-project cryo state for data-contract serialization: an observable list of sample plane
 * records and a lock flag. Adding or removing a record and changing the lock both raise
 * PropertyChanged. That is the single signal a holder can listen to in order to persist and react.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Rendario.Applications.Perseus.Plugin.Cryo.Manager
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class CryoProjectSettings : INotifyPropertyChanged
    {
        [DataMember]
        ObservableCollection<CryoSamplePlaneRecord> cryoSamplePlaneRecords;

        [DataMember(Order = 2)]
        bool isLocked;

        public CryoProjectSettings()
        {
            cryoSamplePlaneRecords = new ObservableCollection<CryoSamplePlaneRecord>();
            cryoSamplePlaneRecords.CollectionChanged += CryoSamplePlaneRecords_CollectionChanged;
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            // Data-contract deserialization skips the constructor, so the handler has to be
            // attached again here. Without it, record changes in a loaded project would raise
            // nothing.
            cryoSamplePlaneRecords.CollectionChanged += CryoSamplePlaneRecords_CollectionChanged;
        }

        void CryoSamplePlaneRecords_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A change to the collection is reported as a change of the whole
            // CryoSamplePlaneRecords property. Edits inside an existing record raise nothing.
            OnPropertyChanged(nameof(CryoSamplePlaneRecords));
        }

        public ObservableCollection<CryoSamplePlaneRecord> CryoSamplePlaneRecords => cryoSamplePlaneRecords;

        public bool IsLocked
        {
            get => isLocked;
            set
            {
                // Assigning the current value raises no event, so it triggers no save downstream.
                if (isLocked != value)
                {
                    isLocked = value;
                    OnPropertyChanged(nameof(IsLocked));
                }
            }
        }

        /// <summary>
        /// Keeps subscribers out of binary serialization of the settings.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    } 
}
