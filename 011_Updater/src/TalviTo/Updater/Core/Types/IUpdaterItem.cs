using System;

namespace TalviTo.Updater.Core.Types
{
    /// <summary>
    /// UpdaterItem definition interface.
    /// </summary>
    public interface IUpdaterItem
    {
        /// <summary>
        /// Gets or sets the Description
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// UpdateFile info.
        /// </summary>
        UpdaterFile File { get; set; }
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        Guid Id { get; set; }
        /// <summary>
        /// Gets or sets the Item name.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Gets or Sets PublishedDateTime.
        /// </summary>
        DateTime PublishedDateTime { get; set; }
        /// <summary>
        /// Gets or sets Target version.
        /// </summary>
        string TargetVersion { get; set; }
        /// <summary>
        /// Gets or Sets Url.
        /// </summary>
        string Url { get; set; }
        /// <summary>
        /// Gets or sets version.
        /// </summary>
        string Version { get; set; }
        /// <summary>
        /// Setters are public, so clone an item before changing it when other lists may still hold
        /// it; the copy stays typed as IUpdaterItem.
        /// </summary>
        IUpdaterItem Clone();
    }
}
