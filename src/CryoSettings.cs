/*
 * User-level cryo settings with change notification and data-contract serialization. Each property
 * setter raises PropertyChanged only when its value actually changes. Two rules link fields.
 * Turning the watch off also turns automatic import off. Any real change of Enabled marks Enabled
 * as chosen by the user. Deserialization restores the import default directory fallback when the
 * stored value is null or empty.
 */
using System;
using System.Windows.Media;

using System.Runtime.Serialization;
using System.ComponentModel;

namespace Rendario.Applications.Perseus.Plugin.Cryo.Manager
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class CryoSettings : INotifyPropertyChanged
    {
        [DataMember]
        Color defaultSiteColor = Colors.Cyan;

        [DataMember]
        bool watchActive;

        [DataMember(Order = 2)]
        bool automaticImport;

        [DataMember]
        string watchedDirectory;

        /// <summary>
        /// A single fallback value used both by the field initializer and by OnDeserialized.
        /// </summary>
        readonly static string LeicaImportDefaultDirectoryDefault = @"D:\";

        [DataMember]
        string leicaImportDefaultDirectory = LeicaImportDefaultDirectoryDefault;

        [DataMember]
        bool enabledIsUserSet;

        [DataMember]
        bool enabled;

        public CryoSettings()
        {
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            // Deserialization bypasses the initializer, so a value absent from the stored data or
            // stored empty would otherwise stay null or empty.
            if (string.IsNullOrEmpty(leicaImportDefaultDirectory))
                leicaImportDefaultDirectory = LeicaImportDefaultDirectoryDefault;
        }

        public Color DefaultSiteColor
        {
            get => defaultSiteColor;
            set
            {
                if (defaultSiteColor != value)
                {
                    defaultSiteColor = value;
                    OnPropertyChanged(nameof(DefaultSiteColor));
                }
            }
        }

        public bool WatchActive
        {
            get => watchActive;
            set
            {
                if (watchActive != value)
                {
                    watchActive = value;
                    OnPropertyChanged(nameof(WatchActive));

                    // Example: with both flags true, setting WatchActive to false raises the
                    // WatchActive change first. It then sets AutomaticImport to false, which
                    // raises its own change. Setting WatchActive to true leaves AutomaticImport as
                    // it is.
                    if (!watchActive)
                        AutomaticImport = false;
                }
            }
        }

        public bool AutomaticImport
        {
            get => automaticImport;
            set
            {
                if (automaticImport != value)
                {
                    automaticImport = value;
                    OnPropertyChanged(nameof(AutomaticImport));
                }
            }
        }

        public string WatchedDirectory
        {
            get => watchedDirectory;
            set
            {
                if (watchedDirectory != value)
                {
                    watchedDirectory = value;
                    OnPropertyChanged(nameof(WatchedDirectory));
                }
            }
        }

        public string LeicaImportDefaultDirectory
        {
            get => leicaImportDefaultDirectory;
            set
            {
                if (leicaImportDefaultDirectory != value)
                {
                    leicaImportDefaultDirectory = value;
                    OnPropertyChanged(nameof(LeicaImportDefaultDirectory));
                }
            }
        }
        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    // The flag becomes true only on an actual change, so assigning the current
                    // value leaves it false. Nothing here resets it.
                    enabledIsUserSet = true;
                    OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        /// <summary>
        /// This is set to true the first time the user explicitly presses enable/disable
        /// for Cryo.
        /// </summary>
        public bool EnabledIsSet => enabledIsUserSet;

        /// <summary>
        /// Keeps subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

        
}
