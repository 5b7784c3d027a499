/*
 * Wraps a StructureNode and a collection of child TreeStructureNode objects into a tree.
 * PropertyChanged is raised whenever either property is assigned, so bound views refresh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GalroVan.Data
{
    public class TreeStructureNode : INotifyPropertyChanged
    {
        private ObservableCollection<TreeStructureNode> _SubFolder;
        public ObservableCollection<TreeStructureNode> SubFolder
        {
            get { return _SubFolder; }
            // Fires on every assignment, even of the same value. Adding to or removing from the
            // collection raises only the collection's own events.
            set { _SubFolder = value; RaisedOnPropertyChanged("SubFolder"); }
        }

        private StructureNode _StructureNode;
        public StructureNode StructureNode
        {
            get { return _StructureNode; }
            set { _StructureNode = value; RaisedOnPropertyChanged("StructureNode"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisedOnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
    }
}
