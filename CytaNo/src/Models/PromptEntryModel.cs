/*
 * Bindable node of a prompt tree that is either a folder or a prompt. The constructor that runs
 * decides which, and the choice is fixed afterwards because Type has a private setter. The text
 * and favorite properties notify listeners through MvvmLight's Set when they change.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace CytaNo.Models
{
    public class PromptEntryModel : ObservableObject
    {
        public PromptEntryModel(string aName, string aFolder) 
        {
            try
            {
                // Folders start with an empty Children collection ready to receive child nodes.
                Type = EntryType.Folder;
                Name = aName;
                Folder = aFolder;
                Children = new ObservableCollection<PromptEntryModel>();
            }
            catch { }
        }
        public PromptEntryModel(string aName, string aFolder, string aRole, string aCommand)
        {
            try
            {
                Type = EntryType.Prompt;
                Name = aName;
                Folder = aFolder;
                Role = aRole;
                Command = aCommand;
                // Prompts are leaves, so Children is null rather than empty.
                Children = null;
            }
            catch { }
        }
        public enum EntryType { Folder, Prompt }
        public EntryType Type { get;private set; }
        private string _Name = default;
        private string _Role = default;
        private string _Command = default;
        private string _Folder = default;
        private bool _isFavorite = default;
        /// <summary>
        /// Both flags are derived from Type and left out of JSON. Since Type is fixed, they never
        /// change and raise no notifications.
        /// </summary>
        [JsonIgnore]
        public bool FolderType => Type == EntryType.Folder;
        [JsonIgnore]
        public bool PromptType => Type == EntryType.Prompt;
        public string Name
        {
            get => _Name;
            set => Set(ref _Name, value);
        }
        public string Role
        {
            get => _Role;
            set => Set(ref _Role, value);
        }
        public string Command
        {
            get => _Command;
            set => Set(ref _Command, value);
        }
        public string Folder
        {
            get => _Folder;
            set => Set(ref _Folder, value);
        }

        public bool IsFavorite
        {
            get => _isFavorite;
            set => Set(ref _isFavorite, value);
        }
        /// <summary>
        /// Excluded from JSON, so serializing a folder writes none of its children.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<PromptEntryModel> Children { get; set; }
    }
}
