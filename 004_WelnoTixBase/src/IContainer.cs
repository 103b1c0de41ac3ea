using System.Collections.ObjectModel;

namespace WelnoTix.Base
{
    /// <summary>
    /// ChildContainers holds only the sub-containers, while Children holds the items.
    /// </summary>
    public interface IContainer : IItem
    {
        ObservableCollection<IContainer> ChildContainers { get; }

        ObservableCollection<IItem> Children { get; }

        /// <param name="bForce">if this value is true, the provider walks the entire tree.  if false, it pulls only from the container's local store, or cache if it has one.</param>
        void RefreshChildContainers(bool bForce);

        /// <summary>
        /// bForce has the same meaning as for RefreshChildContainers: true walks the whole tree,
        /// false reads local store or cache.
        /// </summary>
        void RefreshChildren(bool bForce);

        IPhoto AddPhoto(string path, string name);

        IContainer AddContainer(string name);
    }
}
