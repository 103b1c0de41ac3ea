/*
 * Describes one entry in a tree: name, description, parent container, owning service, thumbnail
 * and local-copy paths, and last sync time.
 */
using System;

namespace WelnoTix.Base
{
    public interface IItem
    {
        string Name { get; set; }

        string Description { get; set; }

        IContainer Parent { get; set; }

        IService Owner { get; }

        string ThumbnailName { get; }

        string LocalCopyName { get; }

        string FullName { get; }

        string ThumbnailFullPath { get; }

        string LocalCopyFullPath { get; }

        DateTime LastSyncTime { get; set; }
    }
}
