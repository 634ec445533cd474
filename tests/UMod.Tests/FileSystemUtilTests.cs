using System.Collections.Generic;
using System.IO;
using UMod.Shared;
using Xunit;

public class FileSystemUtilTests
{
    [Fact]
    public void CopiesCountsAndDeletesAFolderTreeWithReadOnlyFiles()
    {
        var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fsutil-" + Path.GetRandomFileName()));
        var source = root.CreateSubdirectory("source");
        File.WriteAllText(Path.Combine(source.FullName, "a.txt"), "a");
        File.WriteAllText(Path.Combine(source.CreateSubdirectory("sub").FullName, "b.txt"), "b");
        var readOnly = new FileInfo(Path.Combine(source.FullName, "c.txt"));
        File.WriteAllText(readOnly.FullName, "c");
        // The read-only file must still be copied, and later deleted with the tree.
        readOnly.IsReadOnly = true;

        var copied = new List<string>();
        var target = new DirectoryInfo(Path.Combine(root.FullName, "target"));
        FileSystemUtil.SafeCopyDirectory(source, target, f => copied.Add(f.Name));

        Assert.Equal(3, copied.Count);
        // Refresh is needed because target did not exist when its DirectoryInfo was made.
        target.Refresh();
        Assert.Equal(3, FileSystemUtil.GetFileCount(target));
        // false counts only the top folder's files: a.txt and c.txt, not sub/b.txt.
        Assert.Equal(2, FileSystemUtil.GetFileCount(target, false));
        Assert.Equal("b", File.ReadAllText(Path.Combine(target.FullName, "sub", "b.txt")));

        FileSystemUtil.SafeDeleteFolder(root);
        Assert.False(Directory.Exists(root.FullName));
    }

    [Fact]
    public void PathRulesFindAndStripFolders()
    {
        var root = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "project"));
        var deep = new DirectoryInfo(Path.Combine(root.FullName, "Assets", "Mods"));
        Assert.True(FileSystemUtil.IsSubDirectoryOf(root, deep));
        Assert.False(FileSystemUtil.IsSubDirectoryOf(deep, root));

        var file = new FileInfo(Path.Combine(deep.FullName, "mod.txt"));
        // Folder names match regardless of case.
        Assert.True(FileSystemUtil.IsDirectoryNameInPath(file, "assets"));
        Assert.False(FileSystemUtil.IsDirectoryNameInPath(file, "Scripts"));
        // Only that folder level is removed, and what lies below it is kept.
        Assert.Equal(Path.Combine(root.FullName, "Mods", "mod.txt"), FileSystemUtil.StripDirectoryNameInPath(file, "Assets").FullName);

        // Equality ignores case, the choice of \ or / as separator, and a trailing separator.
        Assert.True(FileSystemUtil.CheckFileEquality(new FileInfo("Mods\\a.txt"), new FileInfo("mods/A.txt")));
        Assert.True(FileSystemUtil.CheckDirectoryEquality(new DirectoryInfo("Mods/"), new DirectoryInfo("Mods")));
    }
}
