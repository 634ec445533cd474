using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ArchiCAD;
using VerifyActivationUI;
using WelmeTor.Examples;
using Xunit;
using Host = WelmeTor.Examples.ArchiCADHost.Program;
using Commands = OnlyVisibleGeometryTo3DS.MenuCommands;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelmeTor.Integration.ArchiCAD.Tests
{
    /// <summary>
    /// The Registry, the host and the dialog answers are static, which is why tests in this
    /// assembly run one at a time. Each test loads the add-on in the constructor and unregisters it
    /// in Dispose.
    /// </summary>
    public class ArchiCADAddOnTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "archicad-tests-" + Guid.NewGuid().ToString("N"));

        public ArchiCADAddOnTests()
        {
            Directory.CreateDirectory(dir);
            // Version 21 is the default here; the file-format test changes it.
            Registry.GetApplication().Version = "21";
            Host.LoadAddOn();
        }

        public void Dispose()
        {
            // Unregistering lets the next test's LoadAddOn start from an empty registry.
            global::ArchiCAD.WelmeTorCommand.UnregisterFunction(typeof(global::ArchiCAD.WelmeTorCommand));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RegisterFunctionRegistersTheMenuCommands()
        {
            Assert.Equal("WelmeTor", Registry.Commands[(int)Commands.WelmeTor].Name);
            Assert.Equal("License Information", Registry.Commands[(int)Commands.License].Name);
            Assert.Equal("WelmeTor", Registry.Menus[(int)Commands.Root].Name);

            global::ArchiCAD.WelmeTorCommand.UnregisterFunction(typeof(global::ArchiCAD.WelmeTorCommand));
            Assert.Empty(Registry.Commands);
            Assert.Empty(Registry.Menus);
        }

        [Fact]
        public void WelmeTorCommandExportsTheVisibleModelBesideTheProject()
        {
            Host.OpenProject(Path.Combine(dir, "House.pln"));
            using (var user = new DialogUser())
                Host.RunCommand(Commands.WelmeTor);

            byte[] file = File.ReadAllBytes(Path.Combine(dir, "House.3ds"));
            // The file starts with a 2-byte chunk id followed by a 4-byte length that covers the
            // whole file.
            Assert.Equal(0x4D4D, BitConverter.ToUInt16(file, 0));
            Assert.Equal((uint)file.Length, BitConverter.ToUInt32(file, 2));
            Assert.Equal(3, CountChunks(file, 0x4000));
            Assert.Equal(3, CountChunks(file, 0x4120));
        }

        [Fact]
        public void ClosingTheViewPickerExportsNothing()
        {
            Host.OpenProject(Path.Combine(dir, "House.pln"));
            using (var user = new DialogUser())
            {
                // With the ViewPicker answer removed, the picker is closed and nothing may be
                // written.
                user.Buttons.Remove("ViewPicker");
                Host.RunCommand(Commands.WelmeTor);
            }
            Assert.False(File.Exists(Path.Combine(dir, "House.3ds")));
        }

        [Fact]
        public void UnsavedProjectAsksFirstAndExportsToATemporaryFile()
        {
            Host.OpenProject(null);
            MsgBox.Answer = 2;
            using (new DialogUser())
                Host.RunCommand(Commands.WelmeTor);
            Assert.Contains("Would you like to continue?", MsgBox.Shown);

            MsgBox.Answer = 1;
            // Existing .3ds files in the temp folder are noted first, so that only the new one is
            // counted and deleted.
            string[] before = Directory.GetFiles(Path.GetTempPath(), "*.3ds");
            using (new DialogUser())
                Host.RunCommand(Commands.WelmeTor);
            string[] created = Directory.GetFiles(Path.GetTempPath(), "*.3ds").Except(before).ToArray();
            Assert.Single(created);
            Assert.Equal(3, CountChunks(File.ReadAllBytes(created[0]), 0x4000));
            File.Delete(created[0]);
        }

        [Fact]
        public void TheArchiCADVersionChoosesTheFileFormat()
        {
            Host.OpenProject(Path.Combine(dir, "House.pln"));
            // For version 22 the export is a .3mf zip. The count of "<object " occurrences, found
            // by splitting and subtracting one, must be 3.
            Registry.GetApplication().Version = "22";
            using (new DialogUser())
                Host.RunCommand(Commands.WelmeTor);
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(dir, "House.3mf")))
            using (var reader = new StreamReader(zip.GetEntry("3D/3dmodel.model").Open()))
                Assert.Equal(3, reader.ReadToEnd().Split(new[] { "<object " }, StringSplitOptions.None).Length - 1);

            // For version 17 no dialog may appear and no file may be written.
            Registry.GetApplication().Version = "17";
            using (var user = new DialogUser())
            {
                Host.RunCommand(Commands.WelmeTor);
                Assert.Empty(user.Seen);
            }
            Assert.False(File.Exists(Path.Combine(dir, "House.3ds")));
        }

        [Fact]
        public void LicenseCommandShowsTheRefusal()
        {
            using (var user = new DialogUser())
            {
                Host.RunCommand(Commands.License);
                Assert.Contains(user.Seen, s => s.StartsWith("VerifyActivationForm:") && s.Contains("WelmeTor is not activated"));
            }
            using (var form = new VerifyActivationForm())
            using (new DialogUser())
            {
                form.ShowDialog();
                Assert.False(form.IsActivated);
            }
        }

        /// <summary>
        /// This counts chunks with the given id at any nesting depth.
        /// </summary>
        private static int CountChunks(byte[] file, ushort id)
        {
            int count = 0;
            Walk(file, 0, file.Length, id, ref count);
            return count;
        }

        private static void Walk(byte[] file, int start, int end, ushort id, ref int count)
        {
            // Each chunk is a 2-byte id and a 4-byte length that includes its 6-byte header. The
            // loop stops when fewer than 6 bytes remain.
            for (int at = start; at + 6 <= end;)
            {
                ushort chunk = BitConverter.ToUInt16(file, at);
                int length = (int)BitConverter.ToUInt32(file, at + 2);
                if (chunk == id) count++;
                int content = at + 6;
                // The content of this chunk starts with a zero-terminated name, which is skipped
                // before its children are walked.
                if (chunk == 0x4000) while (file[content++] != 0) { }
                // Only these ids are descended into; every other chunk is skipped whole by its
                // length.
                if (chunk == 0x4D4D || chunk == 0x3D3D || chunk == 0x4000 || chunk == 0x4100)
                    Walk(file, content, at + length, id, ref count);
                at += length;
            }
        }
    }
}
