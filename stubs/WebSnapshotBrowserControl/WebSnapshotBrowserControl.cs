// Stand-in for the host program's assembly WebSnapshotBrowserControl, which can't be had: it holds
// only the types that HexEditor and the example host use, so the plug-in builds and loads.
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using IXVEVO.LoadRunner.WebTransport.WebSnapshotBrowserControl;

namespace IXVEVO.LoadRunner.WebTransport.ViewEditor
{
    /// <summary>
    /// A view editor as the host finds it through MEF.
    /// </summary>
    public interface IViewEditor
    {
        /// <summary>
        /// Loads a section's data into the editor and shows it.
        /// </summary>
        bool LoadData(object data);

        /// <summary>
        /// Makes a new editor of the same kind.
        /// </summary>
        IViewEditor NewInstance();
    }

    /// <summary>
    /// How readily the host picks an editor.
    /// </summary>
    public enum ViewPriorityTypes
    {
        DefaultEditor
    }

    /// <summary>
    /// Base of the host's view editors.
    /// </summary>
    public abstract class ViewEditorBase : UserControl, IViewEditor
    {
        /// <summary>
        /// How readily the host picks this editor.
        /// </summary>
        public ViewPriorityTypes ViewPriority { get; set; }

        /// <summary>
        /// The editor's name.
        /// </summary>
        public abstract string EditorName { get; }

        /// <summary>
        /// Loads a section's data into the editor and shows it.
        /// </summary>
        public abstract bool LoadData(object data);

        /// <summary>
        /// Makes a new editor of the same kind.
        /// </summary>
        public abstract IViewEditor NewInstance();

        /// <summary>
        /// Shows the loaded data.
        /// </summary>
        public virtual bool Show()
        {
            return true;
        }
    }

    /// <summary>
    /// Export metadata of a view editor: its name and the section data types it shows.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class EditorMetadataAttribute : Attribute
    {
        /// <summary>
        /// Names the editor and the data types it shows.
        /// </summary>
        public EditorMetadataAttribute(string name, SnapshotManager.SectionDataType[] dataTypes)
        {
            this.Name = name;
            this.DataTypes = dataTypes;
        }

        /// <summary>
        /// The editor's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The section data types the editor shows.
        /// </summary>
        public SnapshotManager.SectionDataType[] DataTypes { get; private set; }
    }
}

namespace IXVEVO.LoadRunner.WebTransport.WebSnapshotBrowserControl
{
    /// <summary>
    /// The host's snapshot sections.
    /// </summary>
    public class SnapshotManager
    {
        /// <summary>
        /// The kind of data a section holds.
        /// </summary>
        public enum SectionDataType
        {
            Binary,
            Text
        }
    }
}
