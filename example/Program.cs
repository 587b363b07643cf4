// The host's part, standing in for the host program: finds the "ViewEditor" export for Binary
// sections through MEF, shows a new editor in a window and loads the file named on the command line.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using IXVEVO.LoadRunner.WebTransport.ViewEditor;
using IXVEVO.LoadRunner.WebTransport.WebSnapshotBrowserControl;

namespace ExampleHost
{
    public static class Program
    {
        /// <summary>
        /// Shows the file named by the first argument in the Binary view editor.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            AssemblyCatalog catalog = new AssemblyCatalog(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HexEditor.dll"));
            CompositionContainer container = new CompositionContainer(catalog);
            IViewEditor editor = container
                .GetExports<IViewEditor, IDictionary<string, object>>("ViewEditor")
                .First(e => ((SnapshotManager.SectionDataType[])e.Metadata["DataTypes"])
                    .Contains(SnapshotManager.SectionDataType.Binary))
                .Value.NewInstance();

            Window window = new Window();
            window.Content = editor;
            window.Loaded += (sender, e) =>
                editor.LoadData(new MemoryStream(File.ReadAllBytes(args[0])));
            new Application().Run(window);
        }
    }
}
