/*
 * Tests the settings wrapper that a property grid shows, and the version text. The wrapper must
 * expose the same property names as the settings object it wraps. Only the output folder gets a
 * folder-browser descriptor. Values set through the grid must land on the wrapped object.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms.Design;
using AcadBlockExtractor.Models.Setup.ElevPointMapping;
using AcadBlockExtractor_UI;
using AcadBlockExtractor_UI.Helpers;
using Xunit;

namespace AcadBlockExtractor.Tests.AcadBlockExtractorUI
{
    /// <summary>The add-in assembly's classes that touch no WPF type: the settings grid wrapper and the version text.</summary>
    public class SetupAndVersionTests
    {
        [Fact]
        public void SettingsWrapper_GivesOnlyTheOutputFolderAFolderBrowser_AndEditsTheWrappedSettings()
        {
            var settings = new EpmSettingsService.Setup_Epm();
            // The wrapper holds a reference to settings, so edits through the wrapper are checked
            // on settings itself.
            var wrapper = new SetupElevPointMapMetadata(settings);

            // A property grid reads the wrapper through TypeDescriptor.
            var props = TypeDescriptor.GetProperties(wrapper);
            var own = TypeDescriptor.GetProperties(settings);
            // Names are compared as ordered sequences, so the wrapper must keep both the set and
            // the order of the settings' properties.
            Assert.Equal(own.Cast<PropertyDescriptor>().Select(p => p.Name), props.Cast<PropertyDescriptor>().Select(p => p.Name));

            // OfType keeps only the swapped descriptors, so this proves that exactly one property
            // is replaced.
            Assert.Equal(new[] { "OutputFolderDirectory" }, props.OfType<FolderBrowserPropertyDescriptor>().Select(p => p.Name));
            var folder = props["OutputFolderDirectory"];
            // The editor is resolved by assembly-qualified type name, so the folder dialog opens
            // from the grid.
            var editor = (EditorAttribute)folder.Attributes[typeof(EditorAttribute)];
            Assert.Equal(typeof(FolderNameEditor).AssemblyQualifiedName, editor.EditorTypeName);
            Assert.Equal(own["OutputFolderDirectory"].DisplayName, folder.DisplayName);
            Assert.Equal(own["OutputFolderDirectory"].Category, folder.Category);

            // The grid writes through the owner that GetPropertyOwner reports; writing through the
            // wrapper would fail if the owner were wrong.
            folder.SetValue(wrapper.GetPropertyOwner(folder), "/out/epm");
            props["LayerName"].SetValue(wrapper.GetPropertyOwner(props["LayerName"]), "Points");
            Assert.Equal(("/out/epm", "Points"), (settings.OutputFolderDirectory, settings.LayerName));
            // The folder descriptor also reads straight from the bare settings object, not only
            // through the wrapper.
            Assert.Equal("/out/epm", folder.GetValue(settings));
        }

        [Fact]
        public void VersionText_ShowsTheAddInAssemblysVersion()
        {
            // The project file sets the version 1.0.0.
            Assert.Equal("1.0.0.0", VersionHelper.GetVersion());
            // VersionText is the GetVersion result with the prefix "Version: ".
            Assert.Equal("Version: 1.0.0.0", VersionHelper.VersionText);
        }
    }
}
