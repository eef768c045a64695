/*
 * Holds the options for one post operation as a bindable object: model name and paths, target
 * locations, and one flag for each destination. Changes are reported through
 * DataContextBase.NotifyPropertyChanged. Each destination setter also reports IsSelectionValid,
 * which is true for the personal or local library, or for a model when at least one model in
 * ModelContainer is selected.
 */
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class PostSettings : DataContextBase
    {
        private string m_ModelName;
        public string ModelName
        {
            get { return m_ModelName; }
            set
            {
                m_ModelName = value;
                // Also reports HasModelBeenSet, which depends on this name. Unlike the flag
                // setters, this setter notifies even when the value has not changed.
                NotifyPropertyChanged(new string[] {nameof(ModelName), nameof(HasModelBeenSet)});
            }
        }

        public bool HasModelBeenSet => !string.IsNullOrEmpty(m_ModelName);

        public string ModelPath { get; set; }
        
        public string ModelFullPath { get; set; }

        public string CivilContentLocation { get; set; }

        public string CivilTemplateLocation { get; set; }

        public bool IsPressurePipeForCivil { get; set; }

        public string CustomizedCatalogName { get; set; }

        public string CustomizedContentFolderPath { get; set; }

        private bool m_PostToMyLibrary;
        public bool PostToMyLibrary
        {
            get { return m_PostToMyLibrary; }
            set
            {
                // An equal value returns early, so no notification is raised; the other flag
                // setters below follow the same rule.
                if (m_PostToMyLibrary == value)
                    return;

                m_PostToMyLibrary = value;
                NotifyPropertyChanged(new string[] { nameof(PostToMyLibrary), nameof(IsSelectionValid) });
                
            }
        }

        private bool m_PostToLocalLibrary;
        public bool PostToLocalLibrary
        {
            get { return m_PostToLocalLibrary; }
            set
            {
                if (m_PostToLocalLibrary == value)
                    return;

                m_PostToLocalLibrary = value;
                NotifyPropertyChanged(new string[] { nameof(PostToLocalLibrary), nameof(IsSelectionValid) });
            }
        }

        private bool m_PostToModel;
        public bool PostToModel
        {
            get { return m_PostToModel; }
            set
            {
                if (m_PostToModel == value)
                    return;

                m_PostToModel = value;
                NotifyPropertyChanged(new string[] { nameof(PostToModel), nameof(IsSelectionValid) });
            }
        }

        private bool m_PostToCustomizedContentFolder;
        public bool PostToCustomizedContentFolder
        {
            get { return m_PostToCustomizedContentFolder; }
            set
            {
                if (m_PostToCustomizedContentFolder == value)
                    return;

                m_PostToCustomizedContentFolder = value;
                NotifyPropertyChanged(new string[] { nameof(PostToCustomizedContentFolder), nameof(IsSelectionValid) });
            }
        }

        private bool m_MergeCatalogIfExists;
        public bool MergeCatalogIfExists
        {
            get { return m_MergeCatalogIfExists; }
            set
            {
                if (m_MergeCatalogIfExists == value)
                    return;

                m_MergeCatalogIfExists = value;
                // IsSelectionValid is reported here as well, although the merge flag does not
                // affect its value.
                NotifyPropertyChanged(new string[] { nameof(MergeCatalogIfExists), nameof(IsSelectionValid) });
            }
        }

        private IWModelContainer m_ModelContainer;
        public IWModelContainer ModelContainer
        {
            get { return m_ModelContainer; }
            set
            {
                m_ModelContainer = value;
                // Setting the container reports only ModelContainer itself, even though
                // SelectedModels reads through it.
                NotifyPropertyChanged(new string []{ nameof(ModelContainer)});
            }
        }
        
        /// <summary>
        /// Reads ModelContainer on every access, so it depends on a container having been set.
        /// </summary>
        public List<IWModel> SelectedModels => ModelContainer.SelectedModels;
        bool AreModelsSelected => SelectedModels.Count > 0;
        public bool IsSuperUserMode
        {
            get
            {
                return App.Current.IsSuperUserMode;
            }
        }
        /// <summary>
        /// The || stops early, so ModelContainer is read only when neither library flag is set.
        /// Example: PostToModel alone with no models selected gives false, and selecting one model
        /// makes it true.
        /// </summary>
        public bool IsSelectionValid => m_PostToMyLibrary || m_PostToLocalLibrary || (m_PostToModel && AreModelsSelected);
    }
}
