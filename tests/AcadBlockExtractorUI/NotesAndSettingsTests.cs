/*
 * Drives the typed note commands and the documentation dump through HostSetup. HostSetup.Answer
 * queues replies to the commands' prompts in order, and HostSetup.Messages records what they
 * write, so each test checks the recorded messages. NotedLine builds the shared starting drawing:
 * a line whose extension dictionary holds an AEC_TEXT_NOTE MText and a Notes Xrecord. A theory
 * round-trips each settings service through its JSON file and restores the user's file afterwards.
 */
using System;
using System.IO;
using System.Linq;
using AcadBlockExtractor.Helpers;
using AcadBlockExtractor.Models.Setup.ElevPointMapping;
using AcadBlockExtractor.Models.Setup.ExtractionOutput;
using AcadBlockExtractor.Models.Setup.RloLayout;
using AcadBlockExtractor_UI;
using AutoCADStandIn;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;
using Xunit;

namespace AcadBlockExtractor.Tests.AcadBlockExtractorUI
{
    /// <summary>The typed commands GETAECNOTE, SETAECNOTE and DUMPEDOC on the AutoCAD stand-in, and the settings files.</summary>
    [Collection("Acad")]
    public class NotesAndSettingsTests
    {
        /// <summary>A new drawing holding a line whose extension dictionary holds a note object (an MText) and a Notes Xrecord.</summary>
        static ObjectId NotedLine(string note)
        {
            HostSetup.NewDocument();
            var line = new Line(Point3d.Origin, new Point3d(10, 0, 0));
            var id = HostSetup.Add(line);
            line.CreateExtensionDictionary();
            var dictionary = HostSetup.Get<DBDictionary>(line.ExtensionDictionary);
            dictionary.SetAt("AEC_TEXT_NOTE", new MText { Contents = note });
            // The Xrecord holds the text Bearing under DXF code 1 and the integer 2 under group
            // code 70.
            dictionary.SetAt("Notes", new Xrecord { Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, "Bearing"), new TypedValue(70, 2)) });
            return id;
        }

        [Fact]
        public void SetAecNote_ThenGetAecNote_ReadsBackTheNoteSet()
        {
            var line = NotedLine("Old");
            // Replies in order: pick the line for SETAECNOTE, type "Fire rated", then pick the
            // line again for GETAECNOTE.
            HostSetup.Answer(line, "Fire rated", line);
            AecNotes.SetAecNote();
            AecNotes.GetAecNote();
            Assert.Equal(new[] { "\nNotes updated.", "\nAEC note runtime type: " + typeof(MText).FullName, "\nNotes: Fire rated" }, HostSetup.Messages);
        }

        [Fact]
        public void AecNotes_CancelledPickOrText_ChangeNothing_AndAnEntityWithoutANoteIsTold()
        {
            var line = NotedLine("Old");
            // The first SETAECNOTE pick is cancelled. The second SETAECNOTE picks the line, then
            // its text prompt is cancelled. GETAECNOTE's pick is cancelled too.
            HostSetup.Answer(PromptStatus.Cancel, line, PromptStatus.Cancel, PromptStatus.Cancel);
            AecNotes.SetAecNote();
            AecNotes.SetAecNote();
            AecNotes.GetAecNote();
            // Cancelled prompts print nothing at all.
            Assert.Empty(HostSetup.Messages);
            var note = HostSetup.Get<DBDictionary>(HostSetup.Get<Line>(line).ExtensionDictionary).GetAt("AEC_TEXT_NOTE");
            Assert.Equal("Old", HostSetup.Get<MText>(note).Contents);

            // A bare circle: SETAECNOTE creates no note, and the dictionary it opened is rolled back.
            var circle = HostSetup.Add(new Circle { Radius = 1 });
            // Picks for GETAECNOTE and then SETAECNOTE, followed by the note text "New".
            HostSetup.Answer(circle, circle, "New");
            AecNotes.GetAecNote();
            AecNotes.SetAecNote();
            Assert.Equal(new[] { "\n(no extension dictionary)", "\nNo 'AEC_TEXT_NOTE' object present on this entity." }, HostSetup.Messages);
            Assert.True(HostSetup.Get<Circle>(circle).ExtensionDictionary.IsNull);

            // An empty dictionary now exists, so GETAECNOTE reports the missing entry rather than
            // the missing dictionary.
            HostSetup.Get<Circle>(circle).CreateExtensionDictionary();
            HostSetup.Answer(circle);
            AecNotes.GetAecNote();
            Assert.Equal("\n(no 'AEC_TEXT_NOTE' entry)", HostSetup.Messages.Last());
        }

        [Fact]
        public void DumpEDoc_ListsHyperlinks_DictionaryEntries_AndXDataStrings()
        {
            var line = NotedLine("Old");
            var entity = HostSetup.Get<Line>(line);
            entity.Hyperlinks.Add(new HyperLink { Name = "https://example.com/a", SubLocation = "Sheet 2", Description = "Spec" });
            // XData: application DOCS, one ASCII string and an integer under group code 1070.
            entity.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "DOCS"),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Checked"), new TypedValue(1070, 5));
            HostSetup.Answer(line);
            DocDataFixed.DumpEntityDocumentation();
            // Only strings are listed under XData, so the 1070 integer is left out. The MText
            // entry shows just its DXF class name, while the Notes Xrecord lists each value with
            // its group code.
            Assert.Equal(new[]
            {
                "\n--- Hyperlinks (1) ---", "\n  https://example.com/a  (Sheet 2)  Spec",
                "\n--- ExtensionDictionary (Xrecords) ---", "\n  Key: AEC_TEXT_NOTE", "    (AcDbMText)", "\n  Key: Notes", "    [1] Bearing", "    [70] 2",
                "\n--- XData (strings) ---", "\n  RegApp: DOCS", "\n    [String] Checked",
            }, HostSetup.Messages);
        }

        [Fact]
        public void SetNotesViaXrecord_OnAnEntityWithoutADictionary_WritesNotesThatTryGetNotesReads()
        {
            HostSetup.NewDocument();
            var circle = HostSetup.Add(new Circle { Radius = 1 });
            // The circle has no extension dictionary yet, so writing notes has to make one.
            DocDataFixed.SetNotesViaXrecord(circle, "Anchor bolts");
            Assert.True(DocDataFixed.TryGetNotes(circle, out var notes));
            Assert.Equal("Anchor bolts", notes);
        }

        /// <summary>
        /// A setting saved by one instance is read by a new one; with the file gone, a new instance
        /// writes it with the defaults. The user's file is put back as it was.
        /// </summary>
        [Theory]
        [InlineData(typeof(AppSettingsService), nameof(DirectoriesHelper.Setup_App_FilePath), "AcceptedUseTerms", true)]
        [InlineData(typeof(ExtractionOutputSettingsService), nameof(DirectoriesHelper.Setup_DataExtractOutput_FilePath), "OutputFolderDirectory", "/tmp/dex")]
        [InlineData(typeof(EpmSettingsService), nameof(DirectoriesHelper.Setup_Epm_FilePath), "LayerName", "Marks")]
        [InlineData(typeof(RloLayoutSettingsService), nameof(DirectoriesHelper.Setup_RloLayout_FilePath), "WallsAutolayerName", "Walls 2")]
        public void Settings_SavedValueIsReadByANewInstance_AndAMissingFileIsCreatedWithTheDefaults(Type service, string pathProperty, string setting, object value)
        {
            // The settings paths are non-public static properties, read by reflection under the
            // name given in the test data.
            var path = (string)typeof(DirectoriesHelper).GetProperty(pathProperty, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // The user's file bytes, or null if none, kept for the finally block.
            var before = File.Exists(path) ? File.ReadAllBytes(path) : null;
            // The service's settings object, read through its lazy (or, for dex, eager) property.
            var settingsProperty = service.GetProperties().Single(p => p.PropertyType.DeclaringType == service);
            object Settings(object s) => settingsProperty.GetValue(s);
            var settingProperty = settingsProperty.PropertyType.GetProperty(setting);
            try
            {
                var saver = Activator.CreateInstance(service);
                settingProperty.SetValue(Settings(saver), value);
                service.GetMethod("SaveAppSettings").Invoke(saver, null);
                // A second, fresh instance must load the saved value from disk.
                Assert.Equal(value, settingProperty.GetValue(Settings(Activator.CreateInstance(service))));

                File.Delete(path);
                // The defaults come from the settings type's parameterless constructor.
                var defaults = Activator.CreateInstance(settingsProperty.PropertyType);
                Assert.Equal(settingProperty.GetValue(defaults), settingProperty.GetValue(Settings(Activator.CreateInstance(service))));
                // The chosen value must differ from the default, or the first check could pass
                // without a real save.
                Assert.NotEqual(value, settingProperty.GetValue(defaults));
                // The written file equals the defaults serialized by JsonConvert with default
                // options, so it has no indentation.
                Assert.Equal(JsonConvert.SerializeObject(defaults), File.ReadAllText(path));
            }
            finally
            {
                // Puts back the user's file, or removes the one the test created.
                if (before == null) File.Delete(path); else File.WriteAllBytes(path, before);
            }
        }
    }
}
